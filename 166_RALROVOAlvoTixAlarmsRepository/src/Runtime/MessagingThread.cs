/*
 * Runs a background loop that drains two bounded retry queues, one for mail and one for outgoing
 * SMS. It also polls a GSM modem for incoming SMS and puts their replies back into the SMS queue.
 * Callers can enqueue from any thread while the worker thread dequeues, so each queue is locked on
 * itself and the running flag has its own lock. OpenGsmModem must succeed before any SMS work
 * happens, because the loop skips SMS while the modem is marked failed. Stop clears the flag,
 * waits for the loop to end and only then closes the modem.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using RALROVO.AlvoTix.AlarmsRepository.Configuration;
using RALROVO.AlvoTix.GeneralRuntimeAccessor;

using RALROVO.GSMSMS;

namespace RALROVO.AlvoTix.AlarmsRepository.Runtime
{
    class MessagingThread
    {
        private const int REPEAT_MAIL_SEND = 3;
        private const int REPEAT_SMS_SEND = 3;

        private const int MAX_MAIL_QUEUE_COUNT = 200;
        private const int MAX_SMS_QUEUE_COUNT = 20;

        private const int GSM_MODEM_INITIALIZE_PERIOD = 15; // seconds
        /// <summary>
        /// Serves both as the failure threshold in ProcessGsmModemResult and as the number of modem
        /// SMS slots polled and tracked in mGsmModemSlots.
        /// </summary>
        private const int GSM_MODEM_ERROR_COUNT = 10;

        GSMModem mGsmModem;
        DateTime mLastGsmModemInitialization;
        /// <summary>
        /// Starts true, so the loop does no SMS work until OpenGsmModem opens a modem successfully.
        /// </summary>
        bool mGsmModemFailed = true;
        /// <summary>
        /// Starts true, so GSMModemError reports an error until the first successful modem call.
        /// </summary>
        bool mGsmModemError = true;
        int mGsmModemErrors = 0;
        /// <summary>
        /// One flag per modem SMS slot. False means a delete in that slot failed, so the slot is
        /// not read again until a later delete succeeds.
        /// </summary>
        bool[] mGsmModemSlots = new bool[GSM_MODEM_ERROR_COUNT];

        Queue<QueuedMailInfo> mMailQueue = new Queue<QueuedMailInfo>();
        Queue<QueuedSmsInfo> mSmsQueue = new Queue<QueuedSmsInfo>();

        ConnectionsManager mConnectionsManager;

        AlarmsController mParentAlarmsController;

        bool mRunning;
        private object mRunningLock = new object();
        /// <summary>
        /// Read by the worker loop and written from other threads, hence the lock.
        /// </summary>
        public bool Running
        {
            get
            {
                lock (mRunningLock)
                {
                    return mRunning;
                }
            }
            set
            {
                lock (mRunningLock)
                {
                    mRunning = value;
                }
            }
        }
        /// <summary>
        /// Read without a lock, and changed only through ProcessGsmModemResult.
        /// </summary>
        public bool GSMModemError
        {
            get
            {
                return mGsmModemError;
            }
        }

        Thread mThread = null;

        public MessagingThread(AlarmsController parentAlarmsController, ConnectionsManager connectionsManager)
        {
            mGsmModem = null;
            // All slots start enabled, so the first poll reads every slot.
            for (int i = 0; i < GSM_MODEM_ERROR_COUNT; )
            {
                mGsmModemSlots[i++] = true;
            }

            mConnectionsManager = connectionsManager;
            mParentAlarmsController = parentAlarmsController;
        }

        public void RegisterAllVariables()
        {
            try
            {
                // Registers every variable named in the messaging user texts with a 3000 ms
                // TimeSpan. Any exception is swallowed and leaves the remaining variables
                // unregistered.
                System.Collections.ArrayList globalVars = mParentAlarmsController.AlarmReactionConfiguration.MessagingUserTexts.GetAllVariables(true);
                for (int i = 0; i < globalVars.Count; i++)
                {
                    string varString = globalVars[i] as string;
                    mConnectionsManager.RegisterVariable(new ValueProperties(varString, TimeSpan.FromMilliseconds(3000)));
                }
            }
            catch
            {
            }
        }
        
        public void Start()
        {
            lock (mRunningLock)
            {
                // A second Start while running does nothing, so only one worker thread exists at a
                // time.
                if (!mRunning)
                {
                    mRunning = true;
                    mThread = new Thread(new ThreadStart(Execute));
                    mThread.Start();
                    // Runs while the running lock is still held, so the new thread's first Running
                    // check waits until registration finishes.
                    RegisterAllVariables();
                }
            }
        }

        public void Stop()
        {
            lock (mRunningLock)
            {
                if (mRunning)
                {
                    mRunning = false;
                }
            }

            if (mThread != null)
            {
                // Waits for the loop to see the cleared flag, which takes at most one pass plus
                // its 500 ms sleep, so the modem is not closed while the loop still uses it.
                mThread.Join();
            }

            CloseGsmModem();
        }

        public void Execute()
        {
            while (Running)
            {
                TryToSendMailFromQueue();
                if (!mGsmModemFailed)
                {
                    TryToSendSmsFromQueue();
                    TryToReadSms();
                }
                // Each pass sends at most one mail and one SMS, so queues drain at about two items
                // per second.
                Thread.Sleep(500);
            }
        }

        private void TryToSendMailFromQueue()
        {
            QueuedMailInfo actualMail = null;
            lock (mMailQueue)
            {
                if (mMailQueue.Count > 0)
                {
                    actualMail = mMailQueue.Dequeue();
                }
            }

            if (actualMail != null)
            {
                try
                {
                    // The counter drops before each attempt. With REPEAT_MAIL_SEND at 3 a mail is
                    // tried at most three times: 3 to 2 and 2 to 1 requeue it, and 1 to 0 drops
                    // it.
                    actualMail.Counter--;
                    MailSender.SendMail(actualMail.Mail);
                }
                catch (Exception)
                {
                    if (actualMail.Counter > 0)
                    {
                        // The retry goes to the tail of the queue through the size check, so a
                        // full queue drops it.
                        AddMailToQueue(actualMail);
                    }
                }
            }
        }

        private void TryToSendSmsFromQueue()
        {
            QueuedSmsInfo actualSms = null;
            lock (mSmsQueue)
            {
                if (mSmsQueue.Count > 0)
                {
                    // Peek leaves the SMS queued while the modem cannot initialize, so it waits
                    // without using up its retries.
                    actualSms = mSmsQueue.Peek();
                }
            }

            if (actualSms != null)
            {
                try
                {
                    if (InitializeGsmModem())
                    {
                        // Only an exception from the send requeues the message; a false result is
                        // only counted as a modem error.
                        actualSms.Counter--;
                        lock (mSmsQueue)
                        {
                            mSmsQueue.Dequeue(); // Dequeue after check for validity, not after successful sending
                        }

                        ProcessGsmModemResult(SMSSender.SendSMS(mGsmModem, actualSms.Sms));
                    }
                }
                catch (Exception)
                {
                    if (actualSms.Counter > 0)
                    {
                        AddSmsToQueue(actualSms);
                    }
                }
            }
        }

        private void TryToReadSms()
        {
            // Reading happens only when the modem opened and initializes on this pass.
            if (mGsmModem != null && !mGsmModemFailed && InitializeGsmModem())
            {
                string number, smstext;
                for (int i = 1; i <= GSM_MODEM_ERROR_COUNT; i++)
                {
                    // A found message is handed to SMSOperator and its reply queued; a null reply
                    // is ignored by AddSmsToQueue.
                    if (mGsmModemSlots[i - 1] && mGsmModem.ReadSMS(i, out number, out smstext))
                    {
                        AddSmsToQueue(SMSOperator.ProcessSms(number, smstext, mConnectionsManager, mGsmModem, mParentAlarmsController.AlarmReactionConfiguration.MessagingUserTexts, mParentAlarmsController.AlarmReactionConfiguration.CommonGsmModemSettings, mParentAlarmsController.AlarmsID));
                        // The delete result becomes the slot flag, so a message that could not be
                        // deleted is not read and processed again.
                        mGsmModemSlots[i - 1] = mGsmModem.DeleteSMS(i);
                    }
                    if (!Running)
                    {
                        break; // skip reading slots if thread was canceled.
                    }
                }

                // Retries the delete for every disabled slot and re-enables the slot on success.
                // This also runs when reading stopped early.
                for (int i = 0; i < GSM_MODEM_ERROR_COUNT; i++)
                {
                    if (!mGsmModemSlots[i])
                    {
                        mGsmModemSlots[i] = mGsmModem.DeleteSMS(i + 1);
                    }
                }
            }
        }

        public void AddMailToQueue(MailInfo mail)
        {
            if (mail != null)
            {
                AddMailToQueue(new RALROVO.AlvoTix.AlarmsRepository.Configuration.QueuedMailInfo(mail, REPEAT_MAIL_SEND));
            }
        }

        private void AddMailToQueue(QueuedMailInfo mail)
        {
            if (mail != null)
            {
                lock (mMailQueue)
                {
                    // At 200 queued mails, new mail is silently dropped.
                    if (mMailQueue.Count < MAX_MAIL_QUEUE_COUNT)
                    {
                        mMailQueue.Enqueue(mail);
                    }
                }
            }
        }

        public void AddSmsToQueue(SmsInfo sms)
        {
            if (sms != null)
            {
                AddSmsToQueue(new RALROVO.AlvoTix.AlarmsRepository.Configuration.QueuedSmsInfo(sms, REPEAT_SMS_SEND));
            }
        }

        public void AddSmsToQueue(QueuedSmsInfo sms)
        {
            if (sms != null)
            {
                // Diacritics are stripped on every enqueue, retries included, and before the size
                // check, so the text changes even if the message is then dropped.
                sms.Sms.Text = SMSSettings.RemoveDiacriticalMarks(sms.Sms.Text);
                lock (mSmsQueue)
                {
                    // At 20 queued SMS, the message is silently dropped.
                    if (mSmsQueue.Count < MAX_SMS_QUEUE_COUNT)
                    {
                        mSmsQueue.Enqueue(sms);
                    }
                }
            }
        }

        public void OpenGsmModem(int gsmModemPort, int gsmModemBaudrate, string gsmModemPin, GSMModemKind modemKind)
        {
            // A port of zero or less leaves the modem unset and mGsmModemFailed unchanged, so SMS
            // stays disabled.
            if (gsmModemPort > 0)
            {
                mGsmModem = new GSMModem(gsmModemPin, modemKind); // gsmModemPin may be "" (empty)
                mGsmModemFailed = !mGsmModem.Open(gsmModemPort, gsmModemBaudrate);
                mLastGsmModemInitialization = DateTime.MinValue;
            }
        }

        public bool InitializeGsmModem()
        {
            if (mGsmModem != null)
            {
                return ProcessGsmModemResult(mGsmModem.SimpleInitialize());
            }
            return false;
        }

        public void CloseGsmModem()
        {
            if (mGsmModem != null)
            {
                mGsmModem.Close();
            }
        }

        private bool ProcessGsmModemResult(bool result)
        {
            if (result)
            {
                mGsmModemError = false;
            }
            else
            {
                // The error flag rises only on the eleventh failure since the last rise, and then
                // the count restarts. A success clears the flag but keeps the count, so failures
                // keep adding up across successes.
                if (++mGsmModemErrors > GSM_MODEM_ERROR_COUNT)
                {
                    mGsmModemError = true;
                    mGsmModemErrors = 0;
                }
            }
            return result;
        }
    }
}
