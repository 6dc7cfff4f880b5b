using System;

namespace Welvidor.RevitCommonUtils {
  /// <summary>
  /// Keeps together the Quickbrick product (family type) identification data and its part class id
  /// </summary>
  public class CQbProductKey {
    public CQbProductKey( string id, int pcId  ) {
      // Rejects both null and empty ids, though both raise ArgumentNullException.
      if ( string.IsNullOrEmpty( id ) )
        throw new ArgumentNullException(nameof(id));
      this.id = id;
      partClassId = pcId;
    }

    public CQbProductKey() {
      // Default key uses an empty id and -1 as the undefined part class.
      id = string.Empty;
      partClassId = -1;
    }
    /// <summary>
    /// Setter accepts empty values, unlike the constructor.
    /// </summary>
    public string	id				{ get; set; }
    public int		partClassId { get; set; }
  }
}
