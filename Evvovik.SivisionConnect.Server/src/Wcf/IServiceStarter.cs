/*
 * Describes a named service starter whose enabled flag and interval can both be read and changed.
 */
using System;

namespace Evvovik.SivisionConnect.Server.Wcf
{
   internal interface IServiceStarter
   {
      TimeSpan Interval
      {
         get;
         set;
      }

      bool IsEnabled
      {
         get;
         set;
      }

      string ServiceName
      {
         get;
      }
   }
}
