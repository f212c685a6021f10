/*
 * One enum naming six email address kinds: MIME, SMTP and plain to/from.
 */
namespace MEC.Configuration.Base.ControlLists
{
        public enum EmailType { MIMETO, MIMEFROM, SMTPTO, SMTPFROM, TO, FROM };
};
