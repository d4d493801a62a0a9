/*
 * Declares an internal enum whose four members take implicit values zero to three in declaration
 * order.
 */
namespace SdaMinClient
{
    enum Level
    {
        /// <summary>
        /// Zero, so an uninitialized Level field reads as None.
        /// </summary>
        None,
        Error,
        Debug,
        Info,
    }
}
