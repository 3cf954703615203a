using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Globalization;

namespace RALROVO.AlvoTix.Engine.Shared
{
      /// <summary>
      /// Extended <code>TextWriterTraceListener</code> filtering messages by severity and facility.
      /// </summary>
      /// <remarks>
      /// This class is used to connect the .NET logging mechanism based on the <code>System.Diagnostics.Trace</code> static 
      /// class to a log file.
      /// </remarks>
      /// <example language="C#">
      /// <code>
      /// System.Diagnostics.Trace.WriteLine(string message);
      /// </code>	 
      /// </example>
      public class EnhancedTraceListener : TextWriterTraceListener
      {
            /// <summary>
            /// Holds bit set of facilities to log.
            /// </summary>
            private long m_LogFacilities = -1L;

            /// <summary>
            /// Holds log level filter - it is bound to <see cref="LogLevel"/>.
            /// </summary>
            private int m_LogLevel = 10;

            private string m_FileName;

            #region Public Properties
            /// <summary>
            /// Gets/sets bit representation of facilities to log.
            /// </summary> 
            /// <remarks>
            /// This property is used to determine to which facilities the log is enabled.
            /// </remarks>
            public long LogFacilities
            {
                  get
                  {
                        return m_LogFacilities;
                  }
                  // HINT: Setter has to be public to overcome the problem with 
                  // changing the value of a listener added in the default.config
                  set
                  {
                        m_LogFacilities = value;
                  }
            }

            /// <summary>
            /// Gets set log level to be put into log.
            /// </summary>
            /// <remarks>
            /// This property is used to determine what are the lowest log requested severity.
            /// Messages with a lower severity are filtered off.
            /// </remarks>
            public int LogLevel
            {
                  get
                  {
                        return m_LogLevel;
                  }
                  set
                  {
                        m_LogLevel = value;
                  }
            }
            #endregion // Public Properties

            #region CTOR / DTOR
            /// <summary>
            /// Administrative CTOR for creation using configuration mechanism.
            /// </summary>
            public EnhancedTraceListener()
                  : base()
            {
            }
            /// <summary>
            /// Creates trace listener and connects it to the given stream.
            /// </summary>
            /// <param name="stream">The Stream to write to.</param>
            public EnhancedTraceListener(Stream stream)
                  : base(stream)
            {
            }
            /// <summary>
            /// Creates trace listener and connects it to the given filename.
            /// </summary>
            /// <param name="filename">The full path of the file to write to.</param>
            public EnhancedTraceListener(string filename)
                  : base(filename)
            {
                  m_FileName = filename;
            }
            #endregion // CTOR / DTOR

            /// <summary>
            /// Fulfills the Trace.WriteLine call. Delegates to WriteLine (string message, string category).
            /// </summary>
            /// <param name="message">String containing log severity as first digit.</param>
            public override void WriteLine(string message)
            {
                  // Plain Trace.WriteLine calls carry no category, so they are logged under
                  // facility 0; with the default mask of -1 that facility is always enabled.
                  WriteLine(message, EventLogFacility.ToString(0));
            }

            /// <summary>
            /// Fulfills the WriteLine for message and category.
            /// </summary>
            /// <param name="message">String containing log severity as the first digit.</param>
            /// <param name="category">Log facility category. It is used when checking if logging to this facility is enabled.
            /// Valid categories are those in EventLogFacility.</param>
            public override void WriteLine(string message, string category)
            {
                  int message_severity = 9;
                  try
                  {
                        // Only the first character is parsed, so the severity is a single digit
                        // from 0 to 9, e.g. "4Disk full" gives severity 4 and the text "Disk
                        // full".
                        message_severity = Int32.Parse(message[0].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                  }
                  catch (Exception)
                  {
                        // A message with no leading digit gets a "1" added in front, so that
                        // Substring(1) below strips that digit and keeps the whole original text.
                        // An empty message also lands here because message[0] throws.
                        message = 1 + message;
                        message_severity = 1;
                  }

                  int facility_number = EventLogFacility.FromString(category);
                  // A message passes only if its severity is at least LogLevel and its facility
                  // bit is set in the mask. Example: LogFacilities 1 and facility 0 gives 1<<0 =
                  // 1, so it is kept; facility 1 gives 2 & 1 = 0, so it is dropped. Because the
                  // shift is done on an int, only facilities 0 to 31 can ever match.
                  if ((message_severity >= m_LogLevel) && (((1 << facility_number) & m_LogFacilities) != 0))
				  {
                        try
						{
                              // If the log file was deleted while the listener is running, it is
                              // created again so that later lines are not lost.
                              if (!String.IsNullOrEmpty(m_FileName) && (!File.Exists(m_FileName)))
                              {
                                    Writer = File.CreateText(m_FileName); // For some reason, TraceListener forgets to keep the pointer when the underlying file is deleted.
                              }
                              // The line format is "<severity>\t[category]\tdd.MM.yyyy
                              // HH:mm:ss[UTC]\ttext", and the time is always written in UTC.
                              string final_message = System.String.Format("<{0}>\t[{1}]\t{2}[UTC]\t{3}", message_severity, category, DateTime.UtcNow.ToString("dd.MM.yyyy HH:mm:ss"), message.Substring(1));
							base.WriteLine(final_message);
                              // Flushing after every line means nothing is left in the buffer if
                              // the process stops.
                              base.Flush();
						}
                        catch { }
                  }
            }
      }

      /// <summary>
      /// EventLogger is used for logging messages of different severities and to different facilities.
      /// </summary>      
      public class EventLogger : IEventLogger
      {
            #region Private Member variables

            private string m_file_name;
            private int m_max_buffer_capacity;
            private ArrayList m_buffer;
            private int m_log_level;

		    EnhancedTraceListener m_TraceListener;
            #endregion			 

            #region CTOR

            public EventLogger(string file_name, int max_buffer_capacity)
            {
                  m_file_name = file_name;
                  m_max_buffer_capacity = max_buffer_capacity;
                  m_buffer = ArrayList.Synchronized(new ArrayList());
                  m_log_level = 10;
			
                  // Every write through Trace is flushed straight away.
                  Trace.AutoFlush = true;

                  m_TraceListener = new EnhancedTraceListener(file_name);
                  // At first only facility 0 is enabled, and only severities 4 to 9 are written;
                  // LogFacilities and LogLevel can widen or narrow this.
                  m_TraceListener.LogFacilities = 1L;
                  m_TraceListener.LogLevel = 4;
				
                  // The listener is added to the process-wide Trace.Listeners, so it also receives
                  // Trace output from any other code in the process.
                  Trace.Listeners.Add(m_TraceListener);
            }
            #endregion // CTOR
		
            #region Public Properties
            public long LogFacilities
            {
                  get
                  {
                        return m_TraceListener.LogFacilities;
                  }
                  set
                  {
                        m_TraceListener.LogFacilities = value;
                  }
            }
            /// <summary>
            /// Get/set log level to be put into log.
            /// </summary>
            public int LogLevel
            {
                  get
                  {
                        return m_log_level;
                  }
                  set
                  {
                        m_log_level = value;
                        // The local copy and the listener's filter are kept in step.
                        m_TraceListener.LogLevel = value;
                  }
            }

            #endregion // Public Properties

            #region Public Operations
            public void WriteLineToBuffer(string message)
            {
                  this.WriteLineToBuffer(9, 0, message);
            }

            public void WriteLineToBuffer(int severity, int facility, string message)
            {
                  // The severity is written in front of the text as its first characters, because
                  // the listener reads the first character as the severity. It should therefore be
                  // a single digit from 0 to 9.
                  string final_message = severity.ToString() + message;
                  Trace.WriteLine(final_message, EventLogFacility.ToString(facility));			 
            }

            public void FlushToDisk()
            { 

            }
            #endregion // Public operations		
      }
}
