namespace Welvidor.RevitCommonUtils
{
    public class CQbProductKey
    {
        private string idValue;
        private int partClassIdValue;
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="CQbProductKey"/> Klasse.
        /// </summary>
        /// <param name="id">Die Revit-Id im String-Format.</param>
        /// <param name="pcId">Die Teilklassen-Id</param>
        public CQbProductKey(string id, int pcId)
        {
            // A null or empty id is rejected, so a key built here always carries an identifier;
            // only the parameterless constructor or the setter yields an empty one.
            if (string.IsNullOrEmpty(id))
            {
                throw new System.ArgumentNullException(nameof(id));
            }

            this.id = id;
            this.partClassId = pcId;
        }
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="CQbProductKey"/> Klasse.
        /// </summary>
        public CQbProductKey()
        {
            // Empty key: no identifier and part class -1, which no caller should treat as a real
            // part class.
            this.id = string.Empty;
            this.partClassId = -1;
        }
        /// <summary>
        /// Ruft die Id ab oder legt sie fest.
        /// </summary>
        public string id
        {
            get => this.idValue;
            set => this.idValue = value;
        }
        /// <summary>
        /// Ruft die Teilklassen-Id ab oder legt sie fest.
        /// </summary>
        public int partClassId
        {
            get => this.partClassIdValue;
            set => this.partClassIdValue = value;
        }
    }
}
