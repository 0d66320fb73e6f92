 /*
  * Makes Json.NET use ISO dates with whole seconds and a K time zone suffix, such as Z for UTC
  * values.
  */
 using Newtonsoft.Json;
 using Newtonsoft.Json.Converters;
 using System;
 using System.Diagnostics;
 
 namespace MisaNor.Core.Converter
 {
     [DebuggerStepThrough]
     public class JsonDateTimeConverter : IsoDateTimeConverter
     {
         public JsonDateTimeConverter()
         {
             DateTimeFormat = "yyyy-MM-ddTHH:mm:ssK";
         }
     }
 }
