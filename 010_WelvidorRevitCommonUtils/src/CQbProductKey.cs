/*
 * Pairs a string id with an integer part class id; the parameterless constructor gives an empty id
 * and -1.
 */
using System;


namespace Welvidor.RevitCommonUtils
{
    public class CQbProductKey
    {
        public CQbProductKey() { id = string.Empty; partClassId = -1; }
        public CQbProductKey(string id, int pcId)
        {
            // Throws for both null and empty ids, reporting either as ArgumentNullException.
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException("id");
            this.id = id;
            partClassId = pcId;
        }
        public string id { get; set; }
        public int partClassId { get; set; }
    }
}
