/*
 * Plain data holders: SmsInfo carries a target number and text, and QueuedSmsInfo pairs one
 * SmsInfo with an integer counter that defaults to zero.
 */
using System;

namespace RALROVO.AlvoTix.AlarmsRepository.Configuration
{
    public class SmsInfo
    {
        public String Number;
        public String Text;
    }
    internal class QueuedSmsInfo
    { // internal class for this library
        public SmsInfo Sms;
        public Int32 Counter;
        public QueuedSmsInfo()
        {
            Sms = new SmsInfo();
            Counter = 0;
        }
        public QueuedSmsInfo(SmsInfo sms, Int32 counter)
        {
            Sms = sms;
            Counter = counter;
        }
    }
}
