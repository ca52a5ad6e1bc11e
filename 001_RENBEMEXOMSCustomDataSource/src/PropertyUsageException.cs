/*
 * Defines an exception that wraps a message and its inner cause.
 */
using System;

namespace RENBEMEX.OMS.CustomDataSource
{
  public class PropertyUsageException: Exception
  {
    /// <summary>
    /// Passes both arguments unchanged to the base Exception constructor.
    /// </summary>
    public PropertyUsageException(string message, Exception ex):base(message,ex)
    {
      
    }
  }
}
