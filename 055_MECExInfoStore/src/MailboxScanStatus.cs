/*
 * Mutable record that pairs a mailbox with where in it a scan is and what state that scan is in.
 * The constructor sets all three values, and the properties read or replace them with no checks.
 */
using System;
using System.Net.Mail;
using System.Security.Principal;
using ML.Svc.Base;
using SelraNix.RemotingActivator;
using Microsoft.Exchange.WebServices.Data;
using System.Xml.Serialization;

namespace MEC.ExInfoStore
{
    internal class MailboxScanStatus
    {
        private String mailbox;
        private SCAN_STATUS scanStatus;
        private SCAN_LOCATION scanLocation;

        /// <summary>
        /// Arguments are stored as given; a null mailbox stays null.
        /// </summary>
        internal MailboxScanStatus(String mailbox, SCAN_LOCATION scanLocation, SCAN_STATUS scanStatus)
        {
            this.mailbox = mailbox;
            this.scanLocation = scanLocation;
            this.scanStatus = scanStatus;
        }

        internal String Mailbox
        {
            get
            {
                return mailbox; 
                
            }
            set
            { 
                mailbox = value;
            }
        }

        internal SCAN_LOCATION ScanLocation
        {
            get
            {
                return scanLocation;
            }
            set
            {
                scanLocation = value;
            }
        }

        internal SCAN_STATUS ScanStatus
        {
            get
            {
                return scanStatus;
            }
            set
            {
                scanStatus = value;
            }
        }
    }
}
