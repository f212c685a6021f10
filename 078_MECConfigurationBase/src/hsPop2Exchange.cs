/*
 * Maps a POP-to-Exchange settings document for XmlSerializer: a type named pop2exchange holding
 * logs, dialup and pop sections, where dialup carries a seven-day schedule and pop carries a list
 * of mailboxes. Element names come from the XmlElement and XmlArray attributes, so renaming a C#
 * property leaves the XML unchanged, while changing an attribute string changes the element read
 * and written. Every nested section and list is created up front, so an absent element leaves a
 * default object instead of null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MEC.Configuration.Base
{
    [Serializable()]
	[XmlType("pop2exchange")]
	public class POP2ExchangeObj
	{
        private POP2ExchangeLogs logs = new POP2ExchangeLogs();
        private POP2ExchangeDialup dialup = new POP2ExchangeDialup();
        private POP2ExchangePOP pop = new POP2ExchangePOP();
        [XmlElement("logs")]
        public POP2ExchangeLogs Logs { get { return logs; } set { logs = value; } }
        [XmlElement("dialup")]
        public POP2ExchangeDialup Dialup { get { return dialup; } set { dialup = value; } }
        [XmlElement("pop")]
        public POP2ExchangePOP POP { get { return pop; } set { pop = value; } }
    }

    [Serializable()]
	[XmlType("logs")]
    public class POP2ExchangeLogs
	{
        [XmlElement("log_pop")]
        public bool IsLogPop { get; set; }
        [XmlElement("log_dialup")]
        public bool IsLogDialup { get; set; }
    }

    [Serializable()]
	[XmlType("dialup")]
    public class POP2ExchangeDialup
	{
        [XmlElement("enabled")]
        public bool IsEnabled { get; set; }
        [XmlElement("profile")]
        public string Profile { get; set; }
        [XmlElement("user")]
        public string User { get; set; }
        [XmlElement("password")]
        public string Password { get; set; }
        [XmlElement("option")]
        public string Option { get; set; }
        [XmlElement("schedular")]
        public POP2ExchangeSchedular Schedular { get { return schedular; } set { schedular = value; } }
        /// <summary>
        /// Declared after its property but still initialised when the object is created, so
        /// Schedular is not null on a new instance.
        /// </summary>
        private POP2ExchangeSchedular schedular = new POP2ExchangeSchedular();
    }

    [Serializable()]
	[XmlType("schedular")]
    public class POP2ExchangeSchedular
	{
        [XmlElement("day1")]
        public string Day1 { get; set; }
        [XmlElement("day2")]
        public string Day2 { get; set; }
        [XmlElement("day3")]
        public string Day3 { get; set; }
        [XmlElement("day4")]
        public string Day4 { get; set; }
        [XmlElement("day5")]
        public string Day5 { get; set; }
        [XmlElement("day6")]
        public string Day6 { get; set; }
        [XmlElement("day7")]
        public string Day7 { get; set; }
    }

    [Serializable()]
	[XmlType("pop")]
    public class POP2ExchangePOP
	{
        /// <summary>
        /// XmlArray writes the mailboxes inside one wrapper element named mailboxes, not as
        /// repeated siblings of the other pop elements.
        /// </summary>
        [XmlArray("mailboxes")]
        public List<POP2ExchangeMailbox> Mailboxes { get { return mailboxes; } set { mailboxes = value; } }
        [XmlElement("enabled")]
        public bool IsEnabled { get; set; }
        [XmlElement("check_period")]
        public int CheckPeriod { get; set; }
        [XmlElement("max_size")]
        public int MaxSize { get; set; }
        [XmlElement("if_larger")]
        public string IfLarger { get; set; }

        private List<POP2ExchangeMailbox> mailboxes = new List<POP2ExchangeMailbox>();
    }

    [Serializable()]
    [XmlType("mailbox")]
    public class POP2ExchangeMailbox
    {
        [XmlElement("pop_server")]
        public string PopServer { get; set; }
        [XmlElement("login")]
        public string Login { get; set; }
        [XmlElement("password")]
        public string Password { get; set; }
        [XmlElement("alternate_address")]
        public string AlternateAddress { get; set; }
        [XmlElement("send_to")]
        public string SendTo { get; set; }
        /// <summary>
        /// The port is kept as text, is not checked as a number here, and is "110", the standard
        /// POP3 port, when a mailbox is created or the element is absent.
        /// </summary>
        [XmlElement("port")]
        public string Port { get { return port; } set { port = value; } }
        [XmlElement("use_ssl")]
        public bool IsUseSSL { get; set; }
        [XmlElement("accept_invalid_certificate")]
        public bool IsAcceptInvalidCertificate { get; set; }

        private string port = "110";
    }
}
