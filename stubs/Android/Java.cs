// Stand-in for the Java.Lang and Android.Runtime binding namespaces the code names.
namespace Java.Lang { public class Object { } }
namespace Android.Runtime
{
    public class RegisterAttribute : Attribute { public RegisterAttribute(string name) { } }

    /// <summary>How a managed peer owns the Java object handle it was created for.</summary>
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}
