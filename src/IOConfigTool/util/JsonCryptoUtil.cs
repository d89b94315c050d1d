namespace IOConfigTool.util
{
    /// <summary>
    /// 语言文件与InitFile的解密入口: 这里的文件为明文, 原样返回
    /// </summary>
    public static class JsonCryptoUtil
    {
        public static string Decrypt(string text)
        {
            return text;
        }
    }
}
