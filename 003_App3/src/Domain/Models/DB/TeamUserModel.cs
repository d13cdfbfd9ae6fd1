using App3.Domain.DB;

namespace App3.Domain.Models.DB
{
    /// <summary>
    /// A team member, as the team page gives it and as the TeamUser table keeps it. The ID is the
    /// table's own row id, so it is read but never written.
    /// </summary>
    public class TeamUserModel : BaseModel
    {
        [DB(IsADBRecordForRead = true)]
        public override int ID { get; set; } = -1;

        [DB(IsADBRecord = true)]
        public string TeamUserID { get; set; }

        [DB(IsADBRecord = true)]
        public string TeamUserName { get; set; }

        [DB(IsADBRecord = true)]
        public int MapID { get; set; }

        /// <summary>
        /// Users the page passes in are the visible ones.
        /// </summary>
        [DB(IsADBRecord = true)]
        public bool Visible { get; set; } = true;
    }
}
