/*
 * Exposes the server's administration operations as a WCF web service. Each public method wraps
 * its work in a lambda and hands it, with the incoming message, to CreateResponseHelper or
 * CreateResponseHelperAsync. That lambda calls into the ServerImplementation given to the
 * constructor. The helper checks the configured admin user name and password and runs the lambda
 * only when they match. It then stamps the output message's Error with an ok, bad-credentials or
 * exception result and serializes the message into the response stream. One instance serves every
 * request, so the ServerImplementation reference and the static credential fields are shared by
 * all calls.
 */
using RALROVO.Db.Server.Engine.Administration.Messages;
using InputMessage = RALROVO.Db.Server.Engine.Administration.Messages.InputMessage;
using OutputMessage = RALROVO.Db.Server.Engine.Administration.Messages.OutputMessage;
using RALROVO.Db.Server.Engine.Administration.Permissions;
using RALROVO.Db.Server.Engine.Administration.Users;
using RALROVO.Db.Server.Engine.Administration.Variables;
using RALROVO.Db.Server.Shared;
using RALROVO.Core.ServerMonitor.Shared;
using System;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using RALROVO.Core.Configuration;
using RALROVO.Core.RemoteAccess;

namespace RALROVO.Db.Server.Engine.Administration
{
    /// <summary>
    /// With InstanceContextMode.Single and ConcurrencyMode.Multiple, one object handles every
    /// request and WCF does not queue calls to it, so several operations can run against the same
    /// m_ServerImplementation at the same time. UseSynchronizationContext = false keeps operations
    /// off the host's synchronization context.
    /// </summary>
    [ServiceBehavior(
        Namespace           = "http://dev.vendor.example/esgdb",
        ConcurrencyMode     = ConcurrencyMode.Multiple,
        InstanceContextMode = InstanceContextMode.Single,
        UseSynchronizationContext = false,
        IncludeExceptionDetailInFaults = false)]
    public class AdministrationApiAccess: IAdministrationApi
    {
        /// <summary>
        /// Target of every operation; set once in the constructor and shared by all concurrent
        /// requests.
        /// </summary>
        private ServerImplementation m_ServerImplementation;
        /// <summary>
        /// Both credential fields are static readonly, so they are read once when the class is
        /// first used, and later setting changes do not reach a running service.
        /// </summary>
        private static readonly String m_AdminUser     = AppSettingsGetter.GetString("AdminUserName", "admin");
        /// <summary>
        /// When this is null, the first operand in ValidCredentials is false for every request, so
        /// every operation answers with the bad-credentials result.
        /// </summary>
        private static readonly String m_AdminPassword = AppSettingsGetter.GetString("AdminPassword", null);

        public AdministrationApiAccess(ServerImplementation serverImplementation)
        {
            m_ServerImplementation = serverImplementation;
        }

        /// <summary>
        /// Returns a file stream for the admin folder next to the entry assembly through
        /// WebServerUtilities.GetFileStream. It takes no message and does not go through
        /// ValidCredentials like the other operations.
        /// </summary>
        public Stream GetAdmin()
        {
            // Location is the full path of the started executable, so startDirPath is the
            // directory that holds it.
            var startDirPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            return WebServerUtilities.GetFileStream(startDirPath + "\\admin", startDirPath);
        }

        /// <summary>
        /// Uses the non-short-circuit &amp; so all three operands are always evaluated, even when
        /// no password is configured or the user name already differs. The result is true only when
        /// a password is configured and both user name and password match.
        /// </summary>
        private static bool ValidCredentials(InputMessage msg)
        {
            return (m_AdminPassword != null) &
                   FixedTimeEquals(msg.Credentials.User,     m_AdminUser) &
                   FixedTimeEquals(msg.Credentials.Password, m_AdminPassword);
        }

        /// <summary>
        /// Compares without stopping at the first differing character. The XOR of the lengths seeds
        /// diff, then each position up to the shorter length ORs in the XOR of the two characters.
        /// Example: "abc" vs "abd" gives 0 from the lengths and 'c'^'d' = 7, so false. "ab" vs
        /// "abc" gives 2^3 = 1 from the lengths, so false even though the shared prefix matches.
        /// </summary>
        private static bool FixedTimeEquals(String a, String b)
        {
            // Two nulls count as equal; a null against any string counts as unequal.
            if (a == null || b == null)
            {
                return a == b;
            }
            int diff = a.Length ^ b.Length;
            for (int i = 0; i < a.Length && i < b.Length; i++)
            {
                diff |= a[i] ^ b[i];
            }
            return diff == 0;
        }

        /// <summary>
        /// Synchronous pipeline used by most operations: creates a fresh TO, runs responseCreator
        /// only when the credentials are valid, and always writes TO as JSON. TI is only read for
        /// its credentials, so any InputMessage subtype fits.
        /// </summary>
        private Stream CreateResponseHelper<TI, TO>(TI inMsg, Action<TO> responseCreator)
            where TI: InputMessage
            where TO: OutputMessage, new()
        {
            // The new() constraint lets the helper create the output message. Constructors such as
            // GetAllUsersOutputMessage's create their lists here, so responseCreator receives them
            // ready to use.
            var outMsg = new TO();
            var result = WebServerUtilities.CreateWebRequestResultStream();

            // Exceptions from the credential check or from responseCreator, including the ones the
            // delete lambdas rethrow, are caught here. They become the 1000;UnhandledException
            // result carrying the exception's message, so the client receives a serialized message
            // instead of a service fault for these failures.
            try 
            {
                if (ValidCredentials(inMsg))
                {
                    responseCreator(outMsg);
                    // Runs after responseCreator returns, so it replaces any Error the creator set
                    // and marks every normal return as 0;OK.
                    outMsg.SetResultOk();
                }
                else
                {
                    outMsg.SetResultInvalidCredentials();
                }
            }
            catch (Exception exc)
            {
                outMsg.SetResultException(exc);
            }

            // Serialization happens after the try, so an exception while writing the JSON is not
            // turned into an Error result and propagates to WCF.
            WebServerUtilities.SetWebResponseMime("application/json");

            JsonSerializer<TO>.Serialize(result, outMsg);

            // No await comes before this point, so the request's context is still current and need
            // not be passed in, unlike in the async helper.
            return WebServerUtilities.FinishWebRequestResultStream(result);
        }

        /// <summary>
        /// Async counterpart used by GetData and GetParticularData. It awaits responseCreator and
        /// writes XML or JSON depending on xml; both callers here pass false.
        /// </summary>
        private async Task<Stream> CreateResponseHelperAsync<TI, TO>(TI inMsg, Func<TO, Task> responseCreator, bool xml)
            where TI: InputMessage
            where TO: OutputMessage, new()
        {
            var outMsg   = new TO();
            // Read before any await, because the continuation after responseCreator may run on a
            // thread where WebOperationContext.Current no longer refers to this request. The
            // captured value is handed to FinishWebRequestResultStream at the end.
            var context  = WebOperationContext.Current;
            var result   = WebServerUtilities.CreateWebRequestResultStream();

            //!!! must before accessing WebOperationContext stuff after asynchronous calls.
            WebServerUtilities.SetWebResponseMime("application/json");

            try
            {
                if (ValidCredentials(inMsg))
                {
                    // Awaited inside the try, so exceptions from the async lambda reach the catch
                    // below, such as its InvalidOperationException when data cannot be retrieved.
                    await responseCreator(outMsg);
                    outMsg.SetResultOk();
                }
                else
                {
                    outMsg.SetResultInvalidCredentials();
                }
            }
            catch (Exception exc)
            {
                outMsg.SetResultException(exc);
            }

            // Only the serializer depends on xml; the MIME type set above does not change.
            if (xml)
            {
                XmlSerializer<TO>.Serialize(result, outMsg);
            }
            else
            {
                JsonSerializer<TO>.Serialize(result, outMsg);
            }

            return WebServerUtilities.FinishWebRequestResultStream(context, result);
        }

        /// <summary>
        /// The creator is empty, so the response only reports through Error whether the admin
        /// credentials are accepted.
        /// </summary>
        public Stream CheckCredentials(CheckCredentialsInputMessage msg)
        {
            return CreateResponseHelper<CheckCredentialsInputMessage, CheckCredentialsOutputMessage>(msg, (CheckCredentialsOutputMessage outMsg) => { });
        }

        public Stream GetAllUsers(GetAllUsersInputMessage msg)
        {
            return CreateResponseHelper<GetAllUsersInputMessage, GetAllUsersOutputMessage>(msg, (GetAllUsersOutputMessage outMsg) =>
                                                                                                {
                                                                                                    // FillAllUsers receives the output message whose
                                                                                                    // Users list the constructor has already created.
                                                                                                    m_ServerImplementation.FillAllUsers(outMsg);
                                                                                                });
        }

        public Stream UpdateUser(UpdateUserInputMessage msg)
        {
            return CreateResponseHelper<UpdateUserInputMessage, UpdateUserOutputMessage>(msg, (UpdateUserOutputMessage outMsg) =>
                                                                                              {
                                                                                                  m_ServerImplementation.UpdateUser(msg, outMsg);
                                                                                              });
        }

        public Stream AddUser(AddUserInputMessage msg)
        {
            return CreateResponseHelper<AddUserInputMessage, AddUserOutputMessage>(msg, (AddUserOutputMessage outMsg) =>
                                                                                        {
                                                                                            // AddUser receives only the input message, so the
                                                                                            // response carries nothing but the Error result.
                                                                                            m_ServerImplementation.AddUser(msg);
                                                                                        });
        }

        public Stream GetAllMonitoringData(GetAllMonitoringDataInputMessage msg)
        {
            return CreateResponseHelper<GetAllMonitoringDataInputMessage, GetAllMonitoringDataOutputMessage>(msg, (GetAllMonitoringDataOutputMessage outMsg) =>
                                                                                                                  {
                                                                                                                      // GetAllMonitoringDataOutputMessage does not create
                                                                                                                      // MonitoringData, so that field stays null unless
                                                                                                                      // FillAllMonitoringData sets it.
                                                                                                                      m_ServerImplementation.FillAllMonitoringData(outMsg);
                                                                                                                  });
        }

        public async Task<Stream> GetData(GetDataInputMessage msg)
        {
            return await CreateResponseHelperAsync<GetDataInputMessage, GetDataOutputMessage>(msg, async (GetDataOutputMessage outMsg) =>
                                                                                                   {
                                                                                                       // Preset so that when retrieval fails and the
                                                                                                       // exception below becomes an Error result, the
                                                                                                       // serialized response shows -1 rather than 0, which
                                                                                                       // would look like a real offset.
                                                                                                       outMsg.NextValOfs = -1;
                                                                                                       // The admin credentials checked by the helper are
                                                                                                       // not forwarded; Credentials.Empty is passed
                                                                                                       // instead. Only the variable's Id, the From and To
                                                                                                       // range and the Offset and Count values go along
                                                                                                       // with it.
                                                                                                       var res = await m_ServerImplementation.GetDataAsync(Credentials.Empty, msg.Variable.Id, null, msg.From, msg.To, 0, 1, msg.Offset, msg.Count);
                                                                                                       // Success needs a ReturnCode starting with "0;" and
                                                                                                       // exactly one record in Data, and that single record
                                                                                                       // becomes Values. Any other result throws, and a
                                                                                                       // null ReturnCode throws a NullReferenceException,
                                                                                                       // which the helper reports the same way.
                                                                                                       if ((res.ReturnCode.StartsWith("0;")) && (res.Data != null) && (res.Data.Count == 1))
                                                                                                       {
                                                                                                           outMsg.Values       = res.Data[0];
                                                                                                           outMsg.NextValOfs   = res.NextValueOffset;
                                                                                                       }
                                                                                                       else
                                                                                                       {
                                                                                                           throw new InvalidOperationException("Cannot retrieve the data");
                                                                                                       }
                                                                                                   }, false);
        }

        public async Task<Stream> GetParticularData(GetParticularDataInputMessage msg)
        {
            return await CreateResponseHelperAsync<GetParticularDataInputMessage, GetParticularDataOutputMessage>(msg, async (GetParticularDataOutputMessage outMsg) =>
                                                                                                                        {
                                                                                                                            // Same pattern as GetData, but it passes
                                                                                                                            // msg.DataSpecification instead of a time range and
                                                                                                                            // gives no next offset.
                                                                                                                            var res = await m_ServerImplementation.GetParticularDataAsync(Credentials.Empty, msg.Variable.Id, null, null, msg.DataSpecification, 0, 1);
                                                                                                                            if ((res.ReturnCode.StartsWith("0;")) && (res.Data != null) && (res.Data.Count == 1))
                                                                                                                            {
                                                                                                                                outMsg.Values = res.Data[0];
                                                                                                                            }
                                                                                                                            else
                                                                                                                            {
                                                                                                                                throw new InvalidOperationException("Cannot retrieve the data");
                                                                                                                            }
                                                                                                                        }, false);
        }

        public Stream DeleteData(DeleteDataInputMessage msg)
        {
            return CreateResponseHelper<DeleteDataInputMessage, DeleteDataOutputMessage>(msg, (DeleteDataOutputMessage outMsg) =>
                                                                                              {
                                                                                                  try
                                                                                                  {
                                                                                                      string impResCode;
                                                                                                      // A return of zero or more counts as success. A
                                                                                                      // negative value becomes an exception whose message
                                                                                                      // is impResCode, the implementation's result code.
                                                                                                      if (m_ServerImplementation.DeleteData(Credentials.Empty, msg.Variable.Id, null, msg.From, msg.To, out impResCode) >= 0)
                                                                                                      {
                                                                                                          outMsg.SetResultOk();
                                                                                                      }
                                                                                                      else
                                                                                                      {
                                                                                                          throw new Exception(impResCode);
                                                                                                      }
                                                                                                  }
                                                                                                  catch (Exception exc)
                                                                                                  {
                                                                                                      // Records the exception and rethrows.
                                                                                                      // CreateResponseHelper catches it again and writes
                                                                                                      // the same 1000;UnhandledException result, so the
                                                                                                      // client sees impResCode as the error message.
                                                                                                      outMsg.SetResultException(exc);
                                                                                                      throw;
                                                                                                  }
                                                                                              });
        }

        public Stream GetAllVariables(GetAllVariablesInputMessage msg)
        {
            return CreateResponseHelper<GetAllVariablesInputMessage, GetAllVariablesOutputMessage>(msg, (GetAllVariablesOutputMessage outMsg) =>
                                                                                                        {
                                                                                                            // The whole input message goes along with outMsg,
                                                                                                            // including its UserId, Offset, Count, filter and
                                                                                                            // ordering fields.
                                                                                                            m_ServerImplementation.FillAllVariables(msg, outMsg);
                                                                                                        });
        }

        public Stream UpdateVariable(UpdateVariableInputMessage msg)
        {
            return CreateResponseHelper<UpdateVariableInputMessage, UpdateVariableOutputMessage>(msg, (UpdateVariableOutputMessage outMsg) =>
                                                                                                      {
                                                                                                          m_ServerImplementation.UpdateVariable(msg, outMsg);
                                                                                                      });
        }

        public Stream DeleteVariable(DeleteVariableInputMessage msg)
        {
            return CreateResponseHelper<DeleteVariableInputMessage, DeleteVariableOutputMessage>(msg, (DeleteVariableOutputMessage outMsg) =>
                                                                                                      {
                                                                                                          try
                                                                                                          {
                                                                                                              string impResCode;
                                                                                                              // Follows the DeleteData convention: a negative
                                                                                                              // return is reported with impResCode as the error
                                                                                                              // message.
                                                                                                              if (m_ServerImplementation.DeleteVariables(Credentials.Empty, msg.Variable.Id, null, out impResCode) >= 0)
                                                                                                              {
                                                                                                                  outMsg.SetResultOk();
                                                                                                              }
                                                                                                              else
                                                                                                              {
                                                                                                                  throw new Exception(impResCode);
                                                                                                              }
                                                                                                          }
                                                                                                          catch (Exception exc)
                                                                                                          {
                                                                                                               outMsg.SetResultException(exc);
                                                                                                               throw;
                                                                                                          }
                                                                                                      });
        }

        public Stream GetAllPermissions(GetAllPermissionsInputMessage msg)
        {
            return CreateResponseHelper<GetAllPermissionsInputMessage, GetAllPermissionsOutputMessage>(msg, (GetAllPermissionsOutputMessage outMsg) =>
                                                                                                            {
                                                                                                                // As with variables, the complete input message and
                                                                                                                // the output message are handed to
                                                                                                                // FillAllPermissions.
                                                                                                                m_ServerImplementation.FillAllPermissions(msg, outMsg);
                                                                                                            });
        }

        public Stream AddPermission(AddPermissionInputMessage msg)
        {
            return CreateResponseHelper<AddPermissionInputMessage, AddPermissionOutputMessage>(msg, (AddPermissionOutputMessage outMsg) =>
                                                                                                   {
                                                                                                       // Like AddUser, only the input message is passed, so
                                                                                                       // the response carries just the Error result.
                                                                                                       m_ServerImplementation.AddPermission(msg);
                                                                                                   });
        }

        public Stream UpdatePermission(UpdatePermissionInputMessage msg)
        {
            return CreateResponseHelper<UpdatePermissionInputMessage, UpdatePermissionOutputMessage>(msg, (UpdatePermissionOutputMessage outMsg) =>
                                                                                                          {
                                                                                                              m_ServerImplementation.UpdatePermission(msg, outMsg);
                                                                                                          });
        }

        public Stream DeletePermission(DeletePermissionInputMessage msg)
        {
            return CreateResponseHelper<DeletePermissionInputMessage, DeletePermissionOutputMessage>(msg, (DeletePermissionOutputMessage outMsg) =>
                                                                                                          {
                                                                                                              m_ServerImplementation.DeletePermission(msg, outMsg);
                                                                                                          });
        }

        public Stream ForcePermFilesMerge(PermFilesMergeInputMessage msg)
        {
            return CreateResponseHelper<PermFilesMergeInputMessage, PermFilesMergeOutputMessage>(msg, (PermFilesMergeOutputMessage outMsg) =>
                                                                                                      {
                                                                                                          try
                                                                                                          {
                                                                                                              // The file list is passed through unchanged. A
                                                                                                              // failure is recorded on outMsg and rethrown, and
                                                                                                              // the helper then reports it with the exception's
                                                                                                              // message.
                                                                                                              m_ServerImplementation.ForcePermFilesMerge(msg.PermFiles);
                                                                                                              outMsg.SetResultOk();
                                                                                                          }
                                                                                                          catch (Exception exc)
                                                                                                          {
                                                                                                              outMsg.SetResultException(exc);
                                                                                                              throw;
                                                                                                          }
                                                                                                      });
        }
    }
}
