/*
 * An event as a caller supplies it when creating or updating one. Unlike the response types,
 * IsPublic is nullable here, and co-hosts and participants are Account values rather than strings.
 */
using System;
using System.Collections.Generic;
using SyviZa.Data;

namespace SyviZa.Events.Data {
    public struct Event {
        public Guid EventId { get; set; }
        public bool? IsPublic { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public Uri Thumbnail { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string ShareId { get; set; }
        public string[] Categories { get; set; }
        public string[] Tags { get; set; }
        /// <summary>
        /// A byte, so attendee counts range only from 0 to 255.
        /// </summary>
        public byte MaxAttendies { get; set; }
        public string Host { get; set; }
        public ICollection<Account> CoHosts { get; set; }
        public ICollection<Account> Participants { get; set; }
    }
}
