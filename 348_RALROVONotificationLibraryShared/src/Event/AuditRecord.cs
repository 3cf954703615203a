/*
 * Holds one audit entry: a category, a UTC timestamp, an optional project, user and domain, a
 * message template with its arguments, the formatted message and a list of key/value detail items.
 * The public constructors take a LibraryCoreAuditCategory and turn it, and each detail key, into
 * strings with ToString. The protected ones take string categories and ready-made detail items for
 * use by derived records. Every overload except the last forwards down a chain that stamps
 * DateTime.UtcNow and ends in the explicit-timestamp constructor, so all formatting and defaulting
 * happens in one place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.NotificationLibrary.Shared.Event {
    public class AuditRecord {
        // ovlivňuje práva nad administraci 
        public string Category { get; set; }
        public DateTime Timestamp { get; set; }

        //meta informace o acountu, který na vyvolal audit
        // první dvě budou naplněny jenom tam kde je znám "user", v backendu zatím znám není
        public string User { get; set; }
        public string Domain { get; set; }
        
        // projekt projectId kde je znám
        public Guid? ProjectId { get; set; }

        // zpráva pro audit (originál včetně prvotního parametru zpráva)
        public string Format { get; set; }

        // zprávy výstup string.Format(Format, Params) tedy cca příprava na i18n
        public object[] Params { get; set; }
        public string FormatedMessage { get; set; }

        public List<AuditRecordDeailItem> AuditRecordDeailItems { get; set; }  

        /// <summary>
        /// Message-only overloads pass no arguments, so the text is stored verbatim and never goes
        /// through string.Format; braces in it are kept as written.
        /// </summary>
        public AuditRecord(LibraryCoreAuditCategory category, string message) : this(category, null, null, null, message) {
        }
        
        public AuditRecord(LibraryCoreAuditCategory category, Guid? projectId, string user, string domain, string message) : this(category, projectId, user, domain, null, message) {
        }

        public AuditRecord(LibraryCoreAuditCategory category, Guid? projectId, string user, string domain, IEnumerable<KeyValuePair<LibraryCoreAuditDeailItemKey, string>> detailItems, string message) : this(category, projectId, user, domain, detailItems, message, null) {
        }

        public AuditRecord(LibraryCoreAuditCategory category, IEnumerable<KeyValuePair<LibraryCoreAuditDeailItemKey, string>> detailItems, string format, params object[] parameters) : this(category, null, null, null, detailItems, format, parameters) {
        }
        
        /// <summary>
        /// Detail pairs are projected lazily with Select and only materialized by ToList in the
        /// final constructor; a null detailItems stays null through the ?. operator and ends as an
        /// empty list.
        /// </summary>
        public AuditRecord(LibraryCoreAuditCategory category, Guid? projectId, string user, string domain, IEnumerable<KeyValuePair<LibraryCoreAuditDeailItemKey, string>> detailItems, string format, params object[] parameters) : this(DateTime.UtcNow, category.ToString(), projectId, user, domain, detailItems?.Select(x => new AuditRecordDeailItem(x.Key.ToString(), x.Value)), format, parameters) {
        }

        protected AuditRecord(string category, string message) : this(category, null, null, null, message) {
        }
        
        protected AuditRecord(string category, Guid? projectId, string user, string domain, string message) : this(category, projectId, user, domain, null, message) {
        }

        protected AuditRecord(string category, Guid? projectId, string user, string domain, IEnumerable<AuditRecordDeailItem> detailItems, string message) : this(category, projectId, user, domain, detailItems, message, null) {
        }

        protected AuditRecord(string category, IEnumerable<AuditRecordDeailItem> detailItems, string format, params object[] parameters) : this(category, null, null, null, detailItems, format, parameters) {
        }
        
        protected AuditRecord(string category, Guid? projectId, string user, string domain, IEnumerable<AuditRecordDeailItem> detailItems, string format, params object[] parameters) : this(System.DateTime.UtcNow, category, projectId, user, domain, detailItems, format, parameters) {
        }

        /// <summary>
        /// Every other overload ends here, and only a derived class can call it directly with a
        /// timestamp other than now.
        /// </summary>
        protected AuditRecord(DateTime timestamp, string category, Guid? projectId, string user, string domain, IEnumerable<AuditRecordDeailItem> detailItems, string format, params object[] parameters) {
            // mám message se parametry,
            if (parameters != null && parameters.Length > 0) {
                this.FormatedMessage = string.Format(format, parameters);
            }    
            else {
                this.FormatedMessage = format;
            }

            this.Category = category.ToString();
            this.Format = format;
            this.Params = parameters;
            this.Timestamp = timestamp;
            this.ProjectId = projectId;
            
            this.User = user;
            this.Domain = domain;

            if (detailItems != null) {
                // ToList copies the items into a new list, so later changes to the caller's
                // collection do not reach the record; a null input gives an empty list, never
                // null.
                this.AuditRecordDeailItems = detailItems.ToList();
            }
            else {
                this.AuditRecordDeailItems = new List<AuditRecordDeailItem>();
            }
        }
    }


    
}
