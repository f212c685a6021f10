/*
 * Holds the body and subject condition sets for the key check. It also provides static helpers
 * that read a blob column from the antispam row with id 1 and decode it.
 * GetStreamForAntispamFieldBlob copies the column into a MemoryStream. ParseUintListFromStream
 * turns that stream into 4-byte little-endian unsigned integers, and ParseStringListFromStream
 * splits it into UTF-16 strings, each ended by a two-byte zero. Both parsers rewind the stream
 * first, so the stream returned from the blob reader can be passed straight in.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Text;

namespace MailEssentials.Configuration.Sections
{
    public sealed class SpamKeyCheckSettings : KeyCheckSettingsBase
    {
        readonly SpamSubjectConditions _subjectConditions;
        readonly SpamBodyConditions _bodyConditions;

        public SpamKeyCheckSettings(IConfiguration configuration) : base(configuration)
        {
            // Both condition sets are built over the same configuration object that this class
            // receives.
            _bodyConditions = new SpamBodyConditions(configuration);
            _subjectConditions = new SpamSubjectConditions(configuration);
        }

        /// <summary>
        /// Transforms binary data from the database into a list of uints
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static List<uint> ParseUintListFromStream(Stream stream)
        {
            List<uint> result = new List<uint>();
            if (stream != null)
            {
                // Rewinding is needed because a freshly filled MemoryStream is positioned at its
                // end.
                stream.Position = 0;
                // Each pass consumes four bytes. A trailing group of one to three bytes is dropped
                // by the breaks below.
                while (stream.Position < stream.Length)
                {
                    // We handle the data as being in "little endian" format
                    // custom read the array of bytes
                    int fullValue, currentValue;
                    uint keyId = 0;

                    // first part
                    if ((currentValue = stream.ReadByte()) <= -1)
                        break;

                    fullValue = currentValue;

                    // second part
                    if ((currentValue = stream.ReadByte()) <= -1)
                        break;
                    currentValue <<= 8;
                    fullValue |= currentValue;

                    // third part
                    if ((currentValue = stream.ReadByte()) <= -1)
                        break;
                    currentValue <<= 16;
                    fullValue |= currentValue;

                    // fourth part
                    if ((currentValue = stream.ReadByte()) <= -1)
                        break;
                    currentValue <<= 24;
                    fullValue |= currentValue;

                    // The first byte is the lowest. For example, the bytes 0x10 0x27 0x00 0x00
                    // combine to 0x2710, which is 10000.
                    keyId = (uint)fullValue;
                    result.Add(keyId);
                }
            }
            return result;
        }

        /// <summary>
        /// Converts binary data from the database into a list of keys
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static List<string> ParseStringListFromStream(Stream stream)
        {
            List<string> result = new List<string>();

            if (stream != null)
            {
                stream.Position = 0;
                // Characters are read two bytes at a time and decoded with Encoding.Unicode, which
                // is UTF-16 little-endian.
                StringBuilder sb = new StringBuilder(50);
                // compensate for encoding
                byte[] charBytes = new byte[2];
                while (stream.Position < stream.Length)
                {
                    // Read one character
                    byte currentValue;
                    if ((currentValue = (byte)stream.ReadByte()) > -1)
                        charBytes[0] = currentValue;
                    if ((currentValue = (byte)stream.ReadByte()) > -1)
                        charBytes[1] = currentValue;

                    // A zero character ends the current string. For example, the bytes 41 00 42 00
                    // 00 00 give the string "AB". Two zero characters in a row add an empty
                    // string, and any text after the last zero character is not added to the
                    // result.
                    if (charBytes[0] == 0 && charBytes[1] == 0)
                    {
                        // Delimiter
                        result.Add(sb.ToString());
                        sb.Clear();
                        continue;
                    }

                    sb.Append(Encoding.Unicode.GetChars(charBytes, 0, 2));
                }
            }

            return result;
        }

        /// <summary>
        /// Gets a binary stream for a given antispam setting field
        /// The field should be a blob type field
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="fieldname"></param>
        /// <returns></returns>
        public static Stream GetStreamForAntispamFieldBlob(OleDbConnection connection, string fieldname)
        {
            // A ']' would close the bracketed column name early in the SQL text, so names
            // containing one are rejected.
            if (fieldname != null && fieldname.IndexOf(']') >= 0)
                throw new ArgumentException("Invalid field name", "fieldname");

            using (OleDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = string.Format("SELECT [{0}] FROM [antispam] WHERE [id]=1", fieldname);
                // SequentialAccess streams the column instead of buffering the whole row, which is
                // why the bytes are pulled with GetBytes in chunks.
                using (OleDbDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.SequentialAccess))
                {
                    // When there is no row or the column is NULL, the method returns null, and
                    // both parsers turn null into an empty list.
                    if (reader == null)
                        return null;
                    if (!reader.Read())
                        return null;
                    if (reader.IsDBNull(0))
                        return null;
                    // With a null buffer, GetBytes returns the field's total length. That length
                    // sizes the MemoryStream and drives the countdown below.
                    long length = reader.GetBytes(0, 0, null, 0, 0);

                    byte[] buffer = new byte[1024];
                    Stream result = new MemoryStream((int)length);
                    while (length > 0)
                    {
                        // result.Length serves as the read offset into the field, because it
                        // equals the number of bytes copied so far. For example, a 2500-byte blob
                        // is read as 1024, then 1024, then 452 bytes.
                        long read = reader.GetBytes(0, result.Length, buffer, 0, buffer.Length);
                        length -= read;
                        result.Write(buffer, 0, (int)read);
                    }
                    // The stream is returned positioned at its end, and the parse methods reset
                    // Position themselves.
                    return result;
                }
            }
        }


        public override ConditionsCollectionBase BodyConditions
        {
            get { return _bodyConditions; }
        }

        public override ConditionsCollectionBase SubjectConditions
        {
            get { return _subjectConditions; }
        }
    }
}
