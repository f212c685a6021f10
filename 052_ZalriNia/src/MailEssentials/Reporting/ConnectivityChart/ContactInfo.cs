/*
 * Holds one contact's display name, mail address and weight, built from two- or three-item tuples.
 * Null strings are replaced with empty ones, so readers of these properties never get null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MailEssentials.Reporting.ConnectivityChart {
   public class ContactInfo {
      public const Int32   DefaultWeight = 0;
      
      public String  DisplayName       { get; private set; }
      public String  MailAddress        { get; private set; }
      public Int32   Weight             { get; private set; }

      public ContactInfo (String displayName, String mailAddress, Int32 weight = DefaultWeight) {
         DisplayName = displayName != null ? displayName : String.Empty;
         MailAddress = mailAddress != null ? mailAddress : String.Empty;
         Weight      = weight;
      }

      /// <summary>
      /// Two-item tuples get weight 0. A null tuple throws NullReferenceException when Item1 is
      /// read.
      /// </summary>
      public ContactInfo (Tuple<String, String> tuple) : this(tuple.Item1, tuple.Item2, DefaultWeight) { }
      public ContactInfo (Tuple<String, String, Int32> tuple) : this(tuple.Item1, tuple.Item2, tuple.Item3) { }

      public static ContactInfo  Create (Tuple<String, String> tuple) {
         return new ContactInfo(tuple);
      }

      public static ContactInfo  Create (Tuple<String, String, Int32> tuple) {
         return new ContactInfo(tuple);
      }

      /// <summary>
      /// Builds a new List in input order and keeps any duplicates. A null collection makes Select
      /// throw ArgumentNullException.
      /// </summary>
      public static ICollection<ContactInfo>   Create (ICollection<Tuple<String, String, Int32>> tuples) {
         return tuples.Select(tuple => new ContactInfo(tuple)).ToList();
      }
   } // class ContactInfo
} // namespace MailEssentials.Reporting.ConnectivityChart
