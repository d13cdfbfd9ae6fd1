using System;

namespace App3.Domain.DB
{
    /// <summary>
    /// Base of the models that DBbaseWrapper writes and reads by reflection over their [DB]
    /// properties. A negative ID marks a model not stored yet.
    /// </summary>
    public abstract class BaseModel
    {
        public abstract int ID { get; set; }

        public DateTime DataInserimento { get; set; }
    }
}
