namespace UpgradeAccout.DTO
{
    /// <summary>
    /// This is a subject-mapping record. Its lowercase property names match the field names in the
    /// service's JSON.
    /// </summary>
    class CodeContrastDTO:ResultDTO
    {
   
        public int id { get; set; }
        public string text { get; set; }

        public string no { get; set; }

        public string leaf { get; set; }

        public string isinit { get; set; }

        public string pno { get; set; }

        public int financeSubjectId { get; set; }

        public string matchtext { get; set; }

        public string unMatchText { get; set; }

        /// <summary>
        /// 计量单位
        /// </summary>
        public string measuringUnit { get; set; }

        /// <summary>
        /// 科目余额方向 0贷1借
        /// </summary>
        public string direction { get; set; }

        /// <summary>
        /// 币别符号
        /// </summary>
        public string currSymbol { get; set; }

        /// <summary>
        /// 辅助账类型
        /// </summary>
        public string assistantAccountType { get; set; }

        /// <summary>
        /// 科目级次
        /// </summary>
        public int level { get; set; }
    }
}
