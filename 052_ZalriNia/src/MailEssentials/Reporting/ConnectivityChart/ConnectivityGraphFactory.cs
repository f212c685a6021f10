/*
 * Converts caller tuples into ContactInfo objects and passes them to
 * ConnectivityGraph.GenerateNew, targeting either a file path or a stream with an explicit
 * extension. Any exception, including one raised while converting the tuples, is traced under the
 * chart category and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ZalriNia.Reporting.ConnectivityChart;

namespace MailEssentials.Reporting.ConnectivityChart {
   public static class ConnectivityGraphFactory {
      /// <summary>
      /// Width, height and DPI default to NaN and are passed on unchanged. A null source tuple or
      /// connected collection fails inside the try, so that failure is traced too.
      /// </summary>
      public static IDictionary<String, String>   GenerateNew (Tuple<String, String> sourceContact, ICollection<Tuple<String, String, Int32>> connectedContacts, String targetFilePath, Double width = Double.NaN, Double height = Double.NaN, Double renderDpi = Double.NaN) {
         try { return ConnectivityGraph.GenerateNew(ContactInfo.Create(sourceContact), ContactInfo.Create(connectedContacts), targetFilePath, width, height, renderDpi); }
            catch (Exception exc) {
               Trace.WriteLine("Error: " + exc.ToString(), ConnectivityGraphConfig.TraceCategory);
               // A bare throw rethrows the same exception with its original stack trace, so
               // callers still see the failure after it has been logged.
               throw;
            }
      }

      public static IDictionary<String, String> GenerateNew (Tuple<String, String> sourceContact, ICollection<Tuple<String, String, Int32>> connectedContacts, Stream streamToWriteTo, String extension, Double width = Double.NaN, Double height = Double.NaN, Double renderDpi = Double.NaN) {
         try { return ConnectivityGraph.GenerateNew(ContactInfo.Create(sourceContact), ContactInfo.Create(connectedContacts), streamToWriteTo, extension, width, height, renderDpi); }
            catch (Exception exc) {
               Trace.WriteLine("Error: " + exc.ToString(), ConnectivityGraphConfig.TraceCategory);
               throw;
            }
      }
   } // class ConnectivityGraphFactory
} // namespace MailEssentials.Reporting.ConnectivityChart
