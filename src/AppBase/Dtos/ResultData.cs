/*
 * Builds the common reply shape: Success puts the payload in data with code 200, and Fail sets
 * code 500 with the given message and leaves data null.
 */
namespace Ralrolix.AppBase.Dtos.ResDtos
{
    /// <summary>
    /// 接口返回的统一格式
    /// </summary>
    public class ResultData
    {
        public int code { get; set; }
        public string message { get; set; }
        public object data { get; set; }

        public static ResultData Success(object data)
        {
            return new ResultData { code = 200, message = "成功", data = data };
        }

        public static ResultData Fail(string message)
        {
            return new ResultData { code = 500, message = message };
        }
    }
}
