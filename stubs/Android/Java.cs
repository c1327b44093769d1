// Stand-in for the Java.Lang and Android.Runtime binding namespaces the code names.
namespace Java.Lang { public class Object { } }
namespace Android.Runtime { public class RegisterAttribute : Attribute { public RegisterAttribute(string name) { } } }
