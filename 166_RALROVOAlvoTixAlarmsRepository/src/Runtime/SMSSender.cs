using RALROVO.GSMSMS;
using RALROVO.AlvoTix.AlarmsRepository.Configuration;
using System;

namespace RALROVO.AlvoTix.AlarmsRepository.Runtime
{
    /// <summary>
    /// Class used for sending the SMS to cell phones
    /// </summary>
    sealed class SMSSender
    {
        /// <summary>
        /// Sends the sms according to the reaction settings
        /// specified. 
        /// </summary>
        public static bool SendSMS( GSMModem gsmModem, SmsInfo sms )
        {
            if( null != gsmModem && null != sms )
            {
                bool ret_val = true;

                // the number may hold several phone numbers separated
                // by comma, semicolon or space

                string[] numbers = sms.Number.Split(new char[] {',',';',' '},
                    System.StringSplitOptions.RemoveEmptyEntries);
                foreach (string phoneNumber in numbers)
                {
                    // Every number is tried even after a failure; the result is true only if all
                    // sends succeeded.
                    ret_val &= gsmModem.SendSMS(phoneNumber, sms.Text);
                }

                return ret_val;
            }
            return false;
        }
    }
}
