/*
 * Carries one HTTP call's outcome. IsSuccess defaults to false and both strings to empty.
 */
namespace cymeNo.Services
{
    //返回值类
    public class ResponseInfo
    {
        public bool IsSuccess;
        public string StatusCode = "";
        public string ContentString = "";
    }
}
