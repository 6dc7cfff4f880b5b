/*
 * Holds a product key made of a string id and an integer part class id; the parameterless
 * constructor gives an empty key with part class -1.
 */
using System;

namespace Welvidor.RevitCommonUtils
{
  public class CQbProductKey
  {
    private string m_id;
    private int m_partClassId;

    public CQbProductKey(string id, int pcId)
    {
      // An empty string throws ArgumentNullException too, not only null.
      if(string.IsNullOrEmpty(id))
      {
        throw new ArgumentNullException(nameof(id));
      }
      this.id = id;
      partClassId = pcId;
    }

    public CQbProductKey()
    {
      id = string.Empty;
      partClassId = -1;
    }

    public string id
    {
      // Unlike the constructor, this setter accepts null or empty ids.
      set
      {
        m_id = value;
      }
      get
      {
        return m_id;
      }
    }

    public int partClassId
    {
      set
      {
        m_partClassId = value;
      }
      get
      {
        return m_partClassId;
      }
    }
  }
}
