/*
 * Looks up the multi-language message text of a camera error code, for use by Camera subclasses.
 */
using Globalization;

namespace Cameras
{
    public abstract partial class Camera
    {
        /// <summary>
        /// 获取错误码的多语言信息
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        protected static string ResultErrorMessage(EnumResultErrorCode code)
        {
            return code.ToMultiLanguage<EnumResultErrorCode>();
        }
    }
}
