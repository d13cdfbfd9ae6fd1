/*
 * Declares binary save and load through a BinaryWriter and a BinaryReader.
 */
using System;
using System.IO;

namespace App3.Serializable
{
    public interface ISerializable
    {
        void Serialize(BinaryWriter stream);

        void Deserialize(BinaryReader stream);
    }
}
