namespace App3.Domain.DB
{
    /// <summary>
    /// A row of the Map table, and an item of the server's map catalogue (Map/GetMapsData). The ID
    /// is the server's, so it is written too.
    /// </summary>
    public class MapModel : BaseModel
    {
        [DB(IsADBRecord = true)]
        public override int ID { get; set; } = -1;

        [DB(IsADBRecord = true)]
        public int IDMAPCopia { get; set; }

        [DB(IsADBRecord = true)]
        public double EST { get; set; }

        [DB(IsADBRecord = true)]
        public double SUD { get; set; }

        [DB(IsADBRecord = true)]
        public double NORD { get; set; }

        [DB(IsADBRecord = true)]
        public double OVEST { get; set; }

        [DB(IsADBRecord = true)]
        public string Nome { get; set; }

        [DB(IsADBRecord = true)]
        public string NameToDisplay { get; set; }

        [DB(IsADBRecord = true)]
        public double vTextFactor { get; set; }

        [DB(IsADBRecord = true)]
        public double HTextFactor { get; set; }

        [DB(IsADBRecord = true)]
        public int Width { get; set; }

        [DB(IsADBRecord = true)]
        public int Height { get; set; }

        [DB(IsADBRecord = true)]
        public int Country { get; set; }

        [DB(IsADBRecord = true)]
        public int BlackString { get; set; }
    }
}
