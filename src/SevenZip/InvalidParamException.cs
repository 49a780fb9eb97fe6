/*
 * Parameterless exception reporting a rejected parameter, always with the same fixed message.
 */
namespace SevenZip
{
  using System;

  class InvalidParamException : ApplicationException
  {
    public InvalidParamException() : base("Invalid Parameter") { }
  }
}
