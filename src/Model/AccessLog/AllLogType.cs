namespace Model.AccessLog
{
    /// <summary>
    /// 日志类型
    /// </summary>
    public enum AllLogType
    {
        启动程序时间
    }
}
