/*
 * Turns one received SMS into an action and an optional reply. The text is classified as an alarm
 * acknowledgement, a value query, a value setting or an internal keyword. The sender's number is
 * checked against the configured GSM rights, and the matching handler runs. A null return means no
 * reply is sent. Acknowledgements write 1 to each alarm's variable, while queries and settings go
 * through UserTextParser against the shared connections manager.
 */
using System;

using RALROVO.AlvoTix.AlarmsRepository.Configuration;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.GeneralRuntimeAccessor;

using RALROVO.GSMSMS;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.AlarmsRepository.Runtime
{
    public class SMSOperator
    {
        internal enum SMSMessageKind { AlarmAcknowledgement, GetValues, SetValues, InternalKeyword, None };

        /// <summary>
        /// Replies go back to the sender's number. Senders without the needed right get no reply,
        /// not even an error.
        /// </summary>
        public static SmsInfo ProcessSms(string number, string text, ConnectionsManager connectionsManager, GSMModem modem, UserTexts userTexts, CommonGsmModemParameters gsmParameters, AlarmsIDManipulation alarmsId)
        {
            switch (GetMessageKind(text, userTexts))
            {
                case SMSMessageKind.AlarmAcknowledgement:
                    // Acknowledgements never produce a reply; rights are checked per alarm inside
                    // AcknowledgeAlarm.
                    ProcessAlarmAckSms(number, text, connectionsManager, gsmParameters, alarmsId);
                    return null;
                case SMSMessageKind.GetValues:
                    if (HasRight(number, GSMAccessRight.Read, gsmParameters))
                    {
                        SmsInfo info = new SmsInfo();
                        // Unknown words get a question mark, so the query 'TEMP foo' comes back as
                        // the rendered TEMP text followed by '?foo'.
                        info.Text = UserTextParser.CompileMessage(text, ' ', userTexts, connectionsManager, true);
                        info.Number = number;
                        return info;
                    }
                    else
                    {
                        return null;
                    }
                case SMSMessageKind.SetValues:
                    if (HasRight(number, GSMAccessRight.Write, gsmParameters))
                    {
                        string message = UserTextParser.ProcessReceivedMessage(text, userTexts, connectionsManager);
                        SmsInfo info = new SmsInfo();
                        // An empty result still yields the reply OK, so the sender sees that the
                        // command arrived.
                        info.Text = message.Length > 0 ? message : "OK";
                        info.Number = number;
                        return info;
                    }
                    else
                    {
                        return null;
                    }
                case SMSMessageKind.InternalKeyword:
                    if (HasRight(number, GSMAccessRight.Read, gsmParameters))
                    {
                        string simVals = "";
                        // Only credit is handled. The modem's current operator code picks a
                        // supplementary-service string, and an unmatched code leaves simVals
                        // empty.
                        switch (text.ToLower())
                        {
                            case "credit":
                                string mcc = modem.GetCurrentOperator(OperatorFormat.MobileCountryCodeAndMobileNetworkCode);
                                // Find appropriate string
                                string suplString = "";
                                switch (mcc)
                                {
                                    case "23001":
                                        // mobil
                                        suplString = "*101#";
                                        break;
                                    case "23002":
                                        // Eurotel
                                        suplString = "*104*#";
                                        break;
                                    case "23003":
                                        // GTS Praha
                                        suplString = "*22#";
                                        break;
                                }
                                if (suplString != "")
                                {
                                    simVals = modem.SuplementaryService(suplString);
                                }
                                break;
                        }
                        // No reply is sent when the operator was not matched or the service
                        // returned nothing.
                        if (simVals != "")
                        {
                            SmsInfo info = new SmsInfo();
                            info.Text = simVals;
                            info.Number = number;
                            return info;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                default:
                    return null;
            }
        }

        private static void ProcessAlarmAckSms(string number, string text, ConnectionsManager connectionsManager, CommonGsmModemParameters gsmParameters, AlarmsIDManipulation alarmsId)
        {
            // The first word picks the command: A followed by numeric alarm IDs, or AA for every
            // pending alarm. Any other first word does nothing.
            string[] items = text.Split(' ');
            if (items.Length > 0)
            {
                switch (items[0].ToUpper())
                {
                    case "A":
                        for (int i = 1; i < items.Length; i++)
                        {
                            try
                            {
                                // Each ID is parsed and acknowledged on its own, so for 'A 12 x
                                // 14' the bad token is skipped and 12 and 14 are still handled.
                                AcknowledgeAlarm(alarmsId.GetAlarmIdRecord(long.Parse(items[i])), number, connectionsManager, gsmParameters);
                            }
                            catch
                            {
                                // Ignore all by exceptions, which may be the result of incorrect ID specification.
                            }
                        }
                        break;
                    case "AA":
                        // Acknowledge all unacknowledged alarms.
                        foreach (AlarmsIDManipulation.AlarmId savedAlarmId in alarmsId.GetAllPendingAlarms())
                        {
                            AcknowledgeAlarm(savedAlarmId, number, connectionsManager, gsmParameters);
                        }
                        break;
                }
            }
        }

        private static bool AcknowledgeAlarm(AlarmsIDManipulation.AlarmId alarmId, string number, ConnectionsManager connectionsManager, CommonGsmModemParameters gsmParameters)
        {
            if (connectionsManager != null && alarmId != null)
            {
                // The sender may acknowledge with a Write right, or when its number equals the
                // phone number stored with the alarm.
                if (HasRight(number, GSMAccessRight.Write, gsmParameters) || number == alarmId.PhoneNumber)
                {
                    // Acknowledging writes the integer 1 to the alarm's variable, marked as
                    // current and good.
                    VariableImage variableImage = new VariableImage(alarmId.VariableGuid, 1L, VariableType.Integer, ValueAttributes.NowAndGood);
                    connectionsManager.SetValue(alarmId.VariableId, variableImage, true);
                }
            }
            return false;
        }

        private static SMSMessageKind GetMessageKind(string message, UserTexts userTexts)
        {
            try
            {
                bool isParameter = false;
                bool foundProcessVariable = false;

                // Splitting on single spaces keeps empty items wherever spaces repeat or trail.
                string[] items = message.Split(' ');
                if (items.Length > 0)
                {
                    // The test ignores case, so 'a 5' is an acknowledgement too. It runs first, so
                    // A and AA are never looked up as user-text keywords.
                    if (items[0].ToUpper() == "A" || items[0].ToUpper() == "AA")
                    {
                        // This message contains [A] or [AA], so it is alarm ACKnowledgement.
                        return SMSMessageKind.AlarmAcknowledgement;
                    }
                }
                // credit counts as a keyword only when it is the whole message.
                if (items.Length == 1)
                {
                    switch (items[0].ToLower())
                    {
                        case "credit":
                            // This message contains internal keyword.
                            return SMSMessageKind.InternalKeyword;
                    }
                }

                // scan all items, if there are any user text keywords followed by parameters.
                foreach (string item in items)
                {
                    // A keyword followed by any non-keyword item, even an empty one, means values
                    // follow. 'TEMP 20' is SetValues, while 'TEMP HUM' or plain 'hello' is
                    // GetValues. Items are passed to IsKeyword exactly as typed.
                    if (item.Length > 0 && UserTextParser.IsKeyword(item, userTexts))
                    {
                        foundProcessVariable = true;
                    }
                    else
                    {
                        if (foundProcessVariable)
                        {
                            isParameter = true;
                            break;
                        }
                        foundProcessVariable = false;
                    }
                }

                if (isParameter)
                    return SMSMessageKind.SetValues;
                else
                    return SMSMessageKind.GetValues;
            }
            catch
            {
                // will be returned automatically
            }
            // Reached only when an exception escapes classification, for example a null message.
            return SMSMessageKind.None;
        }

        private static bool HasRight(string number, GSMAccessRight rightKind, CommonGsmModemParameters gsmParameters)
        {
            if (gsmParameters != null)
            {
                foreach (GSMRight gsmRight in gsmParameters.Rights)
                {
                    // The number must match exactly and hold every bit of rightKind. Null
                    // parameters or no matching entry deny the right.
                    if (gsmRight.Number == number && (gsmRight.Rights & rightKind) == rightKind)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
