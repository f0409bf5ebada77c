using System;

namespace Model
{
    /// <summary>
    /// 设备上传的一条识别记录（kq_jl_temp）
    /// </summary>
    public class KqJl
    {
        //厂商 Pensees / MegVii
        public string Vendor { get; set; }
        //设备序列号
        public string Sn { get; set; }
        //人员编号
        public string PersonId { get; set; }
        //识别时间
        public DateTime RecTime { get; set; }
    }
}
