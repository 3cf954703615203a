/*
 * Collects name/value pairs for a log scope and renders them as one comma-separated string. Add
 * can skip null or empty values. A flag is stored with a shared sentinel value so that only its
 * name prints. AddSubItems nests another LogScopeItems, filled by an ILogScopeItems source, which
 * renders in parentheses. The list is created on the first accepted item and is locked on itself
 * while adding and rendering.
 */
namespace RALROVO.Core.Logging
{
    #region .net

    using System;
    using System.Collections.Generic;
    using System.Text;

    #endregion

    public class LogScopeItems
    {
        /// <summary>
        /// Null until the first accepted Add; Count and ToString treat null as no items.
        /// </summary>
        private List<Tuple<string, object>> m_Items;

        /// <summary>
        /// Sentinel marking a flag entry. ToString compares by reference, so only this instance
        /// means flag.
        /// </summary>
        private static object flagObject;

        static LogScopeItems()
        {
            flagObject = new object();
        }

        public int Count
        {
            get { return m_Items?.Count ?? 0; }
        }

        public void Add(string flag)
        {
            // Both options are true, so a flag is always stored.
            this.Add(flag, LogScopeItems.flagObject, true, true);
        }

        public void Add(string name, object value, bool addIfNull = true, bool addIfEmpty = true)
        {
            var add = true;

            // addIfNull is checked first. With addIfNull true and addIfEmpty false, a null value
            // matches none of the empty checks and is stored.
            if (!addIfNull && value == null)
            {
                add = false;
            }
            else if (!addIfEmpty)
            {
                // Empty here means a null or empty string, Guid.Empty, DateTime.MinValue or
                // TimeSpan.Zero. Any other type, including 0 or an empty collection, counts as
                // non-empty.
                if (((value is String) && String.IsNullOrEmpty((String)value)) ||
                     ((value is Guid) && (Guid)value == Guid.Empty) || // Guid specific
                     ((value is Guid?) && ((Guid?)value).Value == Guid.Empty) || // Guid nullable specific
                     ((value is DateTime) && (DateTime)value == DateTime.MinValue) || // Date time specific
                     ((value is DateTime?) && ((DateTime?)value).Value == DateTime.MinValue) || // Date time nullable specific
                     ((value is TimeSpan) && (TimeSpan)value == TimeSpan.Zero) || // TimeSpan specific
                     ((value is TimeSpan?) && ((TimeSpan?)value).Value == TimeSpan.Zero)) // TimeSpan nullable specific
                {
                    add = false;
                }
            }

            if (add)
            {
                // The list is created on the first accepted item and then serves as the lock for
                // later adds and rendering.
                this.m_Items = this.m_Items != null ? this.m_Items : new List<Tuple<string, object>>();
                lock (this.m_Items)
                {
                    this.m_Items.Add(new Tuple<string, object>(name, value));
                }
            }
        }

        public void AddSubItems(string name, ILogScopeItems subItems, LogScopeLevel level, bool addIfNull = true, bool addIfEmpty = true)
        {
            if (subItems != null)
            {
                var logScopeItems = new LogScopeItems();
                // The source fills a fresh collection at the given level. The result is added even
                // when empty if addIfEmpty is true. A null source is recorded as a null value,
                // subject to addIfNull.
                subItems.AddLogScopeItems(level, logScopeItems);
                if ((logScopeItems.Count > 0) || addIfEmpty)
                {
                    this.Add(name, logScopeItems);
                }
            }
            else
            {
                this.Add(name, null, addIfNull);
            }
        }

        public override string ToString()
        {
            // Returns null, not an empty string, when nothing was ever added.
            return this.ToString(null, null);
        }

        public string ToString(string prefix, string suffix)
        {
            if (this.m_Items == null)
            {
                return null;
            }

            var builder = new StringBuilder();
            if (prefix != null)
            {
                builder.Append(prefix);
            }

            lock (this.m_Items)
            {
                // itemOffset marks where the current item began. A separator is written only if
                // the previous item produced text, so an unnamed null adds no stray comma.
                // Example: a:1 then flag f gives "a:1, f".
                int itemOffset = builder.Length;
                for (int i = 0; i < this.m_Items.Count; i++)
                {
                    // Separator if not first
                    if (builder.Length > itemOffset)
                    {
                        builder.Append(", ");
                        itemOffset = builder.Length;
                    }

                    // Name
                    var itemName = this.m_Items[i].Item1;
                    var itemValue = this.m_Items[i].Item2;

                    bool itemNamePresent = !String.IsNullOrEmpty(itemName);
                    if (itemNamePresent)
                    {
                        builder.Append(itemName);
                    }

                    // Flags print only their name, with no colon or value.
                    if (itemValue != LogScopeItems.flagObject)
                    {
                        // Separator
                        if (itemNamePresent)
                        {
                            builder.Append(':');
                        }

                        // Value
                        if (itemValue == null)
                        {
                            // NULL
                            if (itemNamePresent)
                            {
                                builder.Append("null");
                            }
                        }
                        else if (itemValue is String)
                        {
                            // STRING
                            builder.AppendFormat("'{0}'", (String)itemValue);
                        }
                        else if (itemValue is DateTime)
                        {
                            // DateTime
                            var dt = (DateTime)itemValue;
                            // Day.month.year with a 24-hour time, followed by the Kind (Utc, Local
                            // or Unspecified).
                            builder.AppendFormat("{0} {1}", dt.ToString("dd.MM.yyyy HH:mm:ss"), dt.Kind);
                        }
                        else if (itemValue is DateTime?)
                        {
                            // DateTime nullable
                            var dt = (DateTime?)itemValue;
                            if (dt != null)
                            {
                                builder.AppendFormat("{0} {1}", dt.Value.ToString("dd.MM.yyyy HH:mm:ss"), dt.Value.Kind);
                            }
                            else
                            {
                                builder.Append("null");
                            }
                        }
                        else if (itemValue is LogScopeItems)
                        {
                            // SUB ITEMS
                            if (itemNamePresent)
                            {
                                builder.Append("(");
                            }

                            // Append(object) calls the nested ToString, which renders recursively
                            // under the nested lock. A nested set with no items gives null and
                            // appends nothing, so it shows as name:(). Example: name:(a:1, b:'x').
                            builder.Append((LogScopeItems)itemValue);

                            if (itemNamePresent)
                            {
                                builder.Append(")");
                            }
                        }
                        else if (itemValue is Byte[])
                        {
                            // Byte arrays print only their length, e.g. 16 B, never their
                            // contents.
                            builder.AppendFormat("{0} B", ((Byte[])itemValue).Length);
                        }
                        else
                        {
                            // Any other value is written through its own ToString.
                            builder.Append(itemValue);
                        }
                    }
                }
            }

            if (suffix != null)
            {
                builder.Append(suffix);
            }

            return builder.ToString();
        }
    }
}
