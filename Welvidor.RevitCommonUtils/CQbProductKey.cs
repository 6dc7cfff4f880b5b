using System;

namespace Welvidor.RevitCommonUtils {
    /// <summary>
    /// The key of part and class for a product.
    /// </summary>
    public class CQbProductKey {
        /// <summary>
        /// Initialize an instance of CQbProductKey class.
        /// </summary>
        /// <param name="id">Part ID.</param>
        /// <param name="pcId">Part class ID.</param>
        /// <exception cref="ArgumentNullException">Fired when id is empty.</exception>
        public CQbProductKey(string id, int pcId) {
            // Null and empty are both rejected, though ArgumentNullException is thrown for either;
            // a whitespace-only ID still passes.
            if (string.IsNullOrEmpty(id)) {
                throw new ArgumentNullException("id");
            }
            this.id = id;
            this.partClassId = pcId;
        }

        /// <summary>
        /// Initialize an instance of CQbProductKey class.
        /// </summary>
        /// <remarks>
        /// Currently clients only needs the part ID, not the part class ID. Initialize the part class by -1.
        /// </remarks>
        public CQbProductKey() {
            // This bypasses the check in the other constructor, so a blank key holds an empty ID.
            this.id = string.Empty;
            // -1 marks that no part class has been given.
            this.partClassId = -1;
        }

        /// <summary>
        /// The part ID.
        /// </summary>
        public string id {
            get {
                return sId;
            }
            set {
                // The setter does not repeat the constructor's check, so the ID can still become
                // null or empty after construction.
                sId = value;
            }
        }

        /// <summary>
        /// The part class ID.
        /// </summary>
        public int partClassId {
            get {
                return iPartClassId;
                }
            set {
                iPartClassId = value;
            }
        }

        /// <summary>
        /// Stores the part ID.
        /// </summary>
        private string sId;
        /// <summary>
        /// Stores the part class ID.
        /// </summary>
        private int iPartClassId;
    }
}
