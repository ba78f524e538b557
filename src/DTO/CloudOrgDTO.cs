namespace UpgradeAccout.DTO
{
    /// <summary>
    /// 云端组织机构
    /// </summary>
    public class CloudOrgDTO : ResultDTO
    {
        /// <summary>
        /// 组织机构ID
        /// </summary>
        public string OrgId = string.Empty;

        /// <summary>
        /// 组织机构全称
        /// </summary>
        public string OrgFullName = string.Empty;
    }
}
