/*
 * Parameterless exception reporting a data error, always with the same fixed message.
 */
namespace SevenZip
{
  using System;

  class DataErrorException : ApplicationException
  {
    public DataErrorException() : base("Data Error") { }
  }
}
