/*
 * Holds one queued email's details as plain public fields that callers set and read directly, with
 * no validation or behaviour.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Care_Logger.Views
{
    public class EmailQueue
    {
        public int DOC_ID;

        public DateTime Date;

        public string To;

        public string Subject;

        public string Body;

        public string Status;

        public string AttachmentContents;
    }
}
