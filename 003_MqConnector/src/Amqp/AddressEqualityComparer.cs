using System;
using System.Collections.Generic;
using Amqp;

namespace MqConnector.Amqp
{
  /// <summary>
  /// Compares addresses field by field, ignoring case in every string except the password, so addresses that differ
  /// only in case share one cached connection.
  /// </summary>
  public sealed class AddressEqualityComparer : IEqualityComparer<Address>
  {
    public bool Equals(Address x, Address y)
    {
      if (ReferenceEquals(x, y)) return true;
      if (ReferenceEquals(x, null)) return false;
      if (ReferenceEquals(y, null)) return false;
      if (x.GetType() != y.GetType()) return false;
      return string.Equals(x.Scheme, y.Scheme, StringComparison.OrdinalIgnoreCase)
        && x.UseSsl == y.UseSsl
        && string.Equals(x.Host, y.Host, StringComparison.OrdinalIgnoreCase)
        && x.Port == y.Port
        && string.Equals(x.User, y.User, StringComparison.OrdinalIgnoreCase)
        && string.Equals(x.Password, y.Password, StringComparison.Ordinal)
        && string.Equals(x.Path, y.Path, StringComparison.OrdinalIgnoreCase);
    }
    /// <summary>
    /// Hashes the same fields as Equals with a case-insensitive comparer, so equal addresses
    /// hash equal. Null strings contribute 0, and unchecked lets the multiply by 397 wrap instead
    /// of throwing.
    /// </summary>
    public int GetHashCode(Address obj)
    {
      unchecked
      {
        var hashCode = obj.Scheme != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Scheme) : 0;
        hashCode = (hashCode * 397) ^ obj.UseSsl.GetHashCode();
        hashCode = (hashCode * 397) ^ (obj.Host != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Host) : 0);
        hashCode = (hashCode * 397) ^ obj.Port;
        hashCode = (hashCode * 397) ^ (obj.User != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(obj.User) : 0);
        hashCode = (hashCode * 397) ^ (obj.Password != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Password) : 0);
        hashCode = (hashCode * 397) ^ (obj.Path != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Path) : 0);
        return hashCode;
      }
    }
  }
}
