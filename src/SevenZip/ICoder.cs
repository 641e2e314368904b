using System;

namespace SevenZip
{
   /// <summary>
   /// The exception that is thrown when an error in input stream occurs during decoding.
   /// </summary>
   class DataErrorException : ApplicationException
   {
      /// <summary>
      /// Both exceptions carry a fixed message and no detail about the failing input.
      /// </summary>
      public DataErrorException() : base("Data Error") { }
   }

   /// <summary>
   /// The exception that is thrown when the value of an argument is outside the allowable range.
   /// </summary>
   class InvalidParamException : ApplicationException
   {
      public InvalidParamException() : base("Invalid Parameter") { }
   }
}
