using System;

using RALROVO.AlvoTix.AlarmsRepository.Configuration;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.AlvoTix.GeneralRuntimeAccessor;

using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.AlarmsRepository.Runtime
{
    class UserTextParser
    {
        /// <summary>
        /// Parses a user text and compiles data using keywords.
        /// </summary>
        /// <param name="text">Input text to parse.</param>
        /// <param name="keywordIdentifier">Char, which preceds every keyword.</param>
        /// <param name="userTexts">Pointer to user texts definitions.</param>
        /// <param name="connectionsManager">Manager for connections to shared memories.</param>
        /// <param name="addQuestionMarksToNonKeywords">If true, every part not recognized as a keyword starts with a question mark.</param>
        /// <returns>String with all keywords replaced by values.</returns>
        public static string CompileMessage(string text, char keywordIdentifier, UserTexts userTexts, ConnectionsManager connectionsManager, bool addQuestionMarksToNonKeywords)
        {
            string message = "";

            // Each word is handled on its own and followed by one space, and the final Trim
            // removes only the outer spaces. With question marks on, 'TEMP  foo' renders TEMP,
            // then '?', then '?foo', because the empty item between the two spaces is marked as
            // well.
            foreach (string item in text.Split(' '))
            {
                // Only leading identifier characters are stripped and the lookup is upper-case,
                // but non-keywords are copied to the output unchanged.
                string keyword = item.TrimStart(keywordIdentifier).ToUpper();

                if (keyword.Length > 0 && IsKeyword(keyword, userTexts))
                {
                    message += GetDataForUserText(userTexts[keyword], connectionsManager);
                }
                else
                {
                    if (addQuestionMarksToNonKeywords)
                    {
                        message += '?';  // For better message readability in phones
                    }

                    message += item;
                }

                message += ' ';
            }

            return message.Trim();
        }

        /// <summary>
        /// Parses a user text and copies to output all keywords without preceding identified
        /// [keywordIdentifier], while non-keywords are skipped.
        /// </summary>
        /// <param name="text">Input text to parse.</param>
        /// <param name="keywordIdentifier">Char, which preceds every keyword.</param>
        /// <param name="userTexts">Pointer to user texts definitions.</param>
        /// <returns></returns>
        public static string RemoveNonKeywords(string text, char keywordIdentifier, UserTexts userTexts)
        {
            string message = "";

            foreach (string item in text.Split(' '))
            {
                string keyword = item.TrimStart(keywordIdentifier).ToUpper();

                if (keyword.Length > 0 && IsKeyword(keyword, userTexts))
                {
                    // Kept items are copied with their identifier. Every item adds a space, so 'B
                    // c D' with keywords B and D yields 'B  D' with a double space inside.
                    message += item;
                }

                message += ' ';
            }

            return message.Trim();
        }

        /// <summary>
        /// Processes received message (e.g. from SMS) and sets new values
        /// to system variables.
        /// </summary>
        /// <param name="message">Text to be parsed.</param>
        /// <param name="userTexts">Pointer to user texts definitions.</param>
        /// <param name="connectionsManager">Manager for connections to shared memories.</param>
        /// <returns>Only keywords, where each value setting succeeded, is returned.
        /// Keywords, setting of which failed, are preceded with '?' char, so the return value is not always
        /// processed message, but only combination of input text and processed message.</returns>
        public static string ProcessReceivedMessage(string message, UserTexts userTexts, ConnectionsManager connectionsManager)
        {
            string returnMessage = "";

            // Stays true until the first keyword. Only words before it are echoed back with a
            // leading '?', so for 'X TEMP 20' the reply starts '?X '; later non-keywords add
            // nothing.
            bool allFailed = true;

            string[] items = message.Split(' ');
            for (int i = 0; i < items.Length; i++)
            {
                // Keywords are upper-cased here, but the value words after them are checked with
                // IsKeyword as typed.
                string keyword = items[i].ToUpper();

                if (keyword.Length > 0 && IsKeyword(keyword, userTexts))
                {
                    allFailed = false;

                    // Create array of text values, assign to variables, and append to, message
                    i++;
                    // A lone '?' after a keyword writes nothing and adds 'sorry, no help' ahead of
                    // the keyword's current text.
                    if (i < items.Length && items[i] == "?")
                    {
                        // This input does not have chance to be a value (just ? sign was specified).
                        // So, at least add something.
                        returnMessage += "sorry, no help";
                    }
                    else
                    {
                        int j = i;
                        System.Collections.ArrayList userTextsKeywords = new System.Collections.ArrayList();
                        // Values run from after the keyword up to the next keyword, empty item or
                        // end, so 'TEMP 20 21 HUM' gives TEMP the list 20, 21.
                        for (; i < items.Length && (items[i].Length > 0 && !IsKeyword(items[i], userTexts)); i++)
                        {
                            userTextsKeywords.Add(items[i]);
                        }
                        // Write failures are swallowed inside, so the keyword's text below is
                        // reported whether or not the write took effect.
                        SetDataFromUserText(userTexts[keyword], userTextsKeywords, connectionsManager);

                        // Rewinds to the first value word. The loop's increment then moves past
                        // it, and the remaining value words fall through as non-keywords that add
                        // nothing, since a keyword was already seen.
                        i = j;
                    }
                    // The keyword is rendered again from current values, so the reply shows what
                    // is read back after the write.
                    returnMessage += string.Format("{0} ", CompileMessage(keyword, ' ', userTexts, connectionsManager, false));
                }

                // refuse variable setting if input command does not appear to be a keyword.
                if (allFailed)
                    returnMessage += string.Format("?{0} ", keyword);
            }

            return returnMessage;
        }

        internal static string GetDataForUserText(UserText userText, ConnectionsManager connectionsManager)
        {
            string message = "";

            // Texts without variables render even with no connections manager. Texts with
            // variables need one; without it the result is empty.
            if (userText != null && // Text cannot be null
                (userText.Variables.Count == 0 || // If text does not require variable input, ConnectionsManager can be null
                                                                               // (e.g. this can be set for debugging purposes)
                 userText.Variables.Count != 0 && connectionsManager != null))
            {
                int variableIndex = 0;

                // Variable parts consume userText.Variables in order. A part beyond the variable
                // count renders nothing, and so does a variable whose value sample is null.
                foreach (UserTextPart part in userText.TextParts)
                {
                    switch (part.TextPartType)
                    {
                        case UserTextPart.PartType.Static:
                            message += part.Text;
                            break;
                        case UserTextPart.PartType.Variable:
                            if (variableIndex < userText.Variables.Count)
                            {
                                VariableDefinition variableDefinition = userText.Variables[variableIndex] as VariableDefinition;
                                if (variableDefinition != null)
                                {
                                    ValueSample sample = connectionsManager.GetValue(string.Format("svc://{0}/{1}", variableDefinition.ConnectionName, variableDefinition.GUID), variableDefinition.GUID);
                                    if (sample != null)
                                    {
                                        // Prepere number format string like "{0:F2}" from "F2"
                                        string fmtCSString;
                                        switch (variableDefinition.Representation)
                                        {
                                            case VariableDefinition.VariableRepresentation.Analog:
                                                // The part's format is wrapped as a composite item,
                                                // so 'F2' becomes '{0:F2}' and 21.5 renders as
                                                // 21.50, with the current culture's decimal
                                                // separator.
                                                fmtCSString = "{0:" + part.CSFormattingString.Trim() + "}";
                                                message += string.Format(fmtCSString, sample.mVariableImage.Value);
                                                break;
                                            case VariableDefinition.VariableRepresentation.Digital:
                                                try
                                                {
                                                    // Digital values are converted to Int32 and shown by
                                                    // state name. A value that cannot be converted adds
                                                    // nothing.
                                                    message += GetStateString(Convert.ToInt32(sample.mVariableImage.Value), variableDefinition.StateMappings);
                                                }
                                                catch (Exception)
                                                {
                                                    // value might not be convertable to Int32 - just ignore it
                                                }
                                                break;
                                        }
                                    }
                                }
                                variableIndex++;
                            }
                            break;
                    }
                }
            }

            return message;
        }

        internal static string GetStateString(long value, System.Collections.ArrayList stateMappings)
        {
            foreach (VariableDefinition.StateMask mask in stateMappings)
            {
                // The first mapping with an equal value wins. With no match the number itself is
                // returned, so 3 with mappings only for 0 and 1 renders as '3'.
                if (mask.Value == value)
                    return mask.Text;
            }

            return value.ToString();   // if state could not be mapped, return numeric value
        }

        internal static long GetStateValue(string text, System.Collections.ArrayList stateMappings)
        {
            foreach (VariableDefinition.StateMask mask in stateMappings)
            {
                // Names match without regard to case, so 'on' finds a mapping named ON. Failing
                // that, the text must parse as an int; otherwise a FormatException reports the
                // rejected value to the caller.
                if (mask.Text.ToUpper() == text.ToUpper())
                    return mask.Value;
            }

            // if state could not be mapped, return numerical value
            try
            {
                return int.Parse(text);
            }
            catch
            {
                // reported to the caller below
            }
            throw new FormatException();
        }

        internal static void SetDataFromUserText(UserText userText, System.Collections.ArrayList textValues, ConnectionsManager connectionsManager)
        {
            // A text with variables needs a manager. A text without variables passes only with a
            // null manager, and then there is nothing to set.
            if (userText != null && // Text cannot be null
               (userText.Variables.Count == 0 && connectionsManager == null || // If text does not require variable input, ConnectionsManager can be null
                                                                               // (e.g. this can be set for debugging purposes)
                userText.Variables.Count != 0 && connectionsManager != null))
            {
                int variableIndex = 0;

                foreach (UserTextPart part in userText.TextParts)
                {
                    // The n-th variable part takes the n-th value word. Extra words are ignored,
                    // and variables without a word keep their value.
                    if (part.TextPartType == UserTextPart.PartType.Variable && variableIndex < userText.Variables.Count && variableIndex < textValues.Count)
                    {
                        VariableDefinition variableDefinition = userText.Variables[variableIndex] as VariableDefinition;
                        if (variableDefinition != null)
                        {
                            VariableImage variableImage = null;
                            switch (variableDefinition.Representation)
                            {
                                case VariableDefinition.VariableRepresentation.Analog:
                                    try
                                    {
                                        string fv = textValues[variableIndex] as string;

                                        // using point as decimal point
                                        fv = fv.Replace(',', '.');

                                        // XmlConvert parses independently of culture, so after the
                                        // comma swap both '21,5' and '21.5' give 21.5. Bad input
                                        // leaves variableImage null and the variable untouched.
                                        variableImage = new VariableImage(variableDefinition.GUID, System.Xml.XmlConvert.ToDouble(fv), VariableType.Real, ValueAttributes.NowAndGoodManual);
                                    }
                                    catch (Exception)
                                    {
                                        // Value is in wrong format - ignore
                                    }
                                    break;
                                case VariableDefinition.VariableRepresentation.Digital:
                                    try
                                    {
                                        // Add conversion of text values for Digital variables to the number.
                                        variableImage = new VariableImage(variableDefinition.GUID, GetStateValue(textValues[variableIndex] as string, variableDefinition.StateMappings), VariableType.Integer, ValueAttributes.NowAndGoodManual);
                                    }
                                    catch (Exception)
                                    {
                                        // Value is in wrong format - ignore
                                    }
                                    break;
                            }
                            if (variableImage != null)
                            {
                                // Writes go to the same svc address used for reading, marked as
                                // good manual values.
                                connectionsManager.SetValue(string.Format("svc://{0}/{1}", variableDefinition.ConnectionName, variableDefinition.GUID), variableImage, false);
                            }
                            variableIndex++;
                        }
                    }
                }
            }
        }

        internal static bool IsKeyword(string text, UserTexts userTexts)
        {
            // A word is a keyword exactly when the user texts indexer returns an entry for it. A
            // null userTexts means there are no keywords.
            if (userTexts != null && userTexts[text] != null)
                return true;
            else
                return false;
        }
    }
}
