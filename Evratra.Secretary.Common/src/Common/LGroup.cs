namespace Evratra.Secretary.Common
{
    using System;

    /// <summary>
    /// An organiser group as a domain object: what DataMapUtils.ToObject gives back for a group's data.
    /// </summary>
    [Serializable]
    public class LGroup
    {
        public LGroup(string name, int id)
        {
            Name = name;
            ID = id;
        }

        public string Name { get; private set; }

        public int ID { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
