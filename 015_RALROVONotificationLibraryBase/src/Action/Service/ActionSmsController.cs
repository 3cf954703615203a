using RALROVO.Core.Extensions;
using RALROVO.Domain2.ServerAccess;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.NotificationGate.ServerAccess;
using RALROVO.NotificationGate.ServerAccess.ModuleRemoteData;
using RALROVO.NotificationGate.Shared.Model;
using RALROVO.NotificationGate.Shared.RemoteData;
using RALROVO.NotificationLibrary.Base.Action.Data;
using RALROVO.NotificationLibrary.Shared.Action;
using RALROVO.NotificationLibrary.Shared.Action.Acknowledge;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Event;
using RALROVO.NotificationLibrary.Shared.Store;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace RALROVO.NotificationLibrary.Base.Action.Service
{
    /// <summary>
    /// Контроллер действий типа SMS
    /// </summary>
    public class ActionSmsController : IActionController<ActionSmsData>
    {
        /// <summary>
        /// Ключ контроллера
        /// </summary>
        public const string Key = "sms";

        /// <summary>
        /// Количество последних цифр номера телефона для поиска пользователя
        /// </summary>
        public const int SmsPhoneNumberMinNumbersForUserSearch = 9;

        /// <summary>
        /// Таймер перечтитки sms
        /// </summary>
        private Timer m_Timer;

        /// <summary>
        /// В процессе обработки
        /// </summary>
        private volatile bool m_IsInProcess;

        /// <summary>
        /// Точка времени, до которой sms уже прочитаны
        /// </summary>
        private DateTime? m_TimeGateToReadSms = null;

        #region Параметры

        /// <summary>
        /// Регистратор журнала
        /// </summary>
        private ILogger m_Logger;

        /// <summary>
        /// Аудит
        /// </summary>
        private IAudit m_Audit;

        /// <summary>
        /// Категория аудита
        /// </summary>
        private LibraryCoreAuditCategory m_AuditCategory;

        /// <summary>
        /// Интервал чтения сообщений
        /// </summary>
        private double m_SmsReadInterval = 1000;

        #endregion // Параметры

        #region Ments

        /// <summary>
        /// Клиент NotificationGate
        /// </summary>
        private NotificationGateClient m_NotificationGateClient;

        /// <summary>
        /// Клиент Domain2
        /// </summary>
        private Domain2Client m_Domain2Client;

        /// <summary>
        /// Данные для авторизации в Domain2 - для серверных sms рассылок служебный пользователь
        /// </summary>
        private AuthRequest m_Domain2Credentials;

        /// <summary>
        /// Метод обратного вызова для запроса смены состояния данных самой последней сути
        /// </summary>
        private Func<IEnumerable<IConditionEvalCtxDataItem>, string, Task<bool>> m_RequestToChangeCtxDataStateCallback;

        /// <summary>
        /// Вызыватся для добавления данных в статистику активности контроллера
        /// </summary>
        private Action<string, string, double> m_RrequestToActiveRateControllerData;

        /// <summary>
        /// Менеджер ack code
        /// Используется для поиска по тексту прочитанного sms фрагментов совпадающих с сохраненными ack code
        /// </summary>
        private IAckCodeManager m_AckCodeManager;

        /// <summary>
        /// Хранит коды подтверждения, для обработанных сообщений, с victim`ами, если 
        /// на котором коде соответствующий victim не был найден
        /// </summary>
        private Dictionary<string, List<AckMessageCode>> m_NotFoundSmsMessages;

        #endregion // Ments

        /// <summary>
        /// Конструктор
        /// </summary>
        public ActionSmsController()
        {
            m_NotFoundSmsMessages = new Dictionary<string, List<AckMessageCode>>();
        }

        /// <summary>
        /// Получить ключ контроллера
        /// </summary>
        /// <returns></returns>
        public string GetKey()
        {
            return Key;
        }

        /// <summary>
        /// Инициализировать
        /// </summary>
        /// <param name="loggerFactory">Логгер</param>
        /// <param name="auditWithCategory">Аудит + категории аудита</param>
        /// <param name="readMessageInterval">Интервал чтения сообщений</param>
        /// <param name="storeSynchroInterval">Интервал синхронизации с хранилищем</param>
        /// <param name="notificationGateClient">Клиент notificationGate</param>
        /// <param name="domain2Client">Клиент Doman2</param>
        /// <param name="domain2Credentials">Данные для авторизации в Domain2 - для серверных sms рассылок служебный пользователь</param>
        /// <param name="requestToChangeCtxDataStateCallback">Метод обратного вызова для запроса смены состояния данных самой последней сути</param>
        /// <param name="store">Хранилище или пустое значение</param>
        /// <param name="requestToActiveRateControllerData">Вызыватся для добавления данных в статистику активности контроллера</param>
        /// <param name="ackCodeManager">Менеджер ack code</param>
        public void Initialize(ILoggerFactory loggerFactory, IAudit audit, double readMessageInterval, double storeSynchroInterval, NotificationGateClient notificationGateClient, Domain2Client domain2Client, AuthRequest domain2Credentials, Func<IEnumerable<IConditionEvalCtxDataItem>, string, Task<bool>> requestToChangeCtxDataStateCallback, IEnumerable<IStore_ActionController> store, Action<string, string, double> requestToActiveRateControllerData, IAckCodeManager ackCodeManager, ActionControllerInitializer actionControllerInitializer)
        {
            m_Logger = loggerFactory.CreateLogger<ActionSmsController>();

            m_Audit = audit;
            m_AuditCategory = LibraryCoreAuditCategory.CoreRuntime_Sms;
            // The interval is in milliseconds, as required by System.Timers.Timer; it takes effect
            // only at the next Start.
            m_SmsReadInterval = readMessageInterval;
            m_NotificationGateClient = notificationGateClient;
            m_Domain2Client = domain2Client;
            m_Domain2Credentials = domain2Credentials;
            m_RequestToChangeCtxDataStateCallback = requestToChangeCtxDataStateCallback;
            m_RrequestToActiveRateControllerData = requestToActiveRateControllerData;
            m_AckCodeManager = ackCodeManager;
        }

        /// <summary>
        /// Пинг
        /// </summary>
        /// <param name="pingToClientsInstantitedOutside">Признак того, что клиенты контроллера пингуются в GraphManager-е</param>
        /// <returns>Результат</returns>
        public async Task<bool> Ping(bool pingToClientsInstantitedOutside)
        {
            bool result = true;
            if (pingToClientsInstantitedOutside)
            {
                // Check NotificationGate
                RALROVO.Core.Rest.RemoteData.GlobalResponse<RALROVO.NotificationGate.Shared.RemoteData.PingResponse> pingResult = await m_NotificationGateClient.Ping(
                    new RALROVO.Core.Rest.RemoteData.GlobalRequest<RALROVO.NotificationGate.Shared.RemoteData.PingRequest>(null, new RALROVO.NotificationGate.Shared.RemoteData.PingRequest()));
                // Each check is combined with &=, so one failed client makes the whole ping false;
                // when the clients are pinged elsewhere this method always returns true.
                result &= pingResult != null && pingResult.Result != null && pingResult.Result.Code == 0
                    && pingResult.Data != null && pingResult.Data.IsOk;

                // Check Domain2
                RALROVO.Domain2.Shared.RemoteData.PingResponse domain2PingResult = await m_Domain2Client.PingAsync(new RALROVO.Domain2.Shared.RemoteData.PingRequest());
                result &= domain2PingResult != null && domain2PingResult.GlobalResult != null && domain2PingResult.GlobalResult.Result == 0
                    && domain2PingResult.IsOk;
            }

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Старт
        /// </summary>
        public void Start()
        {
            // Start to read sms
            m_Timer = new Timer();
            // AutoReset keeps the timer firing at a fixed interval regardless of how long a pass
            // takes.
            m_Timer.AutoReset = true;
            m_Timer.Interval = m_SmsReadInterval;
            m_Timer.Elapsed += ReadAndProcessSms;
            m_Timer.Start();
        }

        /// <summary>
        /// Стоп
        /// </summary>
        public void Stop()
        {
            if (m_Timer != null)
            {
                // Stop sms read timer
                m_Timer.Stop();
                // The handler is detached before disposal so a tick already queued does not start
                // a new pass on a stopped controller, though a pass in progress continues to its
                // end.
                m_Timer.Elapsed -= ReadAndProcessSms;
                m_Timer.Dispose();
                m_Timer = null;
            }
        }

        /*
         * В целом, особых действий при очистке группы данных в переменных данного контроллера, которые с этим связаны, нет 
         * и не требуется, потому, что все они работают от кодов подтверждения, которые теперь имеют свой собственный 
         * механизм очистки.
         */
        /// <summary>
        /// Группа данных была очищена
        /// </summary>
        /// <param name="conditionEvalContext">Контекст группы данных</param>
        public void GroupCleared(ConditionEvalCtx conditionEvalContext)
        {
            // Нет действий
        }

        /// <summary>
        /// Получить данные для пассивных счетчиков
        /// </summary>
        /// <returns>Данные для пассивных счетчиков</returns>
        public List<Tuple<string, double>> GetPassiveRateControllerData()
        {
            // This controller reports no passive counters; callers receive null, not an empty
            // list.
            return null;
        }

        /// <summary>
        /// Отправить сообщение
        /// </summary>
        /// <param name="messageData">Данные сообщения</param>
        /// <param name="graphId">Идентификатор блока</param>
        /// <param name="conditionEvalContext">Контекст группы</param>
        /// <param name="graphStateCtx">Контекст состояния выполнения графа</param>
        /// <returns>Результат</returns>
        public async Task<Result> SendMessage(ActionSmsData messageData, Guid graphId, ConditionEvalCtx conditionEvalContext, GraphStateCtx graphStateCtx)
        {
            // Both templates are required; an empty one is logged and thrown rather than returned
            // as a failed Result.
            if (String.IsNullOrEmpty(messageData.PhoneNumberTemplate) || String.IsNullOrEmpty(messageData.MessageTemplate))
            {
                Exception error = new Exception("messageData.PhoneNumberTemplate or messageData.TextTemplate is empty");
                m_Logger.LogError(error, "ActionSmsController.SendMessage");
                throw error;
            }

            try
            {
                DateTime startTime = DateTime.Now;

                // Формирование запросов
                string[] phonesArray = messageData.PhoneNumberTemplate.Split(new char[] { ';' });
                List<SendSmsRequest> requests = new List<SendSmsRequest>();
                foreach (string phoneNumber in phonesArray)
                {
                    if (!String.IsNullOrEmpty(phoneNumber))
                        requests.Add(new SendSmsRequest()
                        {
                            PhoneNumber = phoneNumber,
                            Text = messageData.MessageTemplate,
                            ModemConfigId = String.IsNullOrEmpty(messageData.ModemConfigId) ? "1" : messageData.ModemConfigId,
                            Validity = DateTime.UtcNow.Add(messageData.Validity),
                            Metadata = messageData.Metadata
                        });
                }

                // Send
                m_Logger.LogTrace($"SmsActionController START: SendSms:{messageData.PhoneNumberTemplate}");
                RALROVO.Core.Rest.RemoteData.GlobalResponse<SendNotificationBatchResponse> result = await m_NotificationGateClient.SendSmsBatch(
                    new RALROVO.Core.Rest.RemoteData.GlobalRequest<SendSmsBatchRequest>(new RALROVO.Core.Rest.RemoteData.CommonRequest(), new SendSmsBatchRequest() { Sms = requests.ToArray() }));
                Result sendingSmsResult = null;
                // A response without a Result is reported as a controller error instead of
                // throwing; any non-zero gateway code is also a controller error.
                if (result == null || result.Result == null)
                    sendingSmsResult = new Result(ResultCodeType.Error, "Send sms response return Result=null");
                else
                    sendingSmsResult = new Result(result.Result.Code == 0 ? ResultCodeType.Ok : ResultCodeType.Error, result.Result.ToString());
                m_Logger.LogTrace($"SmsActionController END: SendSms:{messageData.PhoneNumberTemplate}: {sendingSmsResult.ToString()}");

                m_Audit.WriteAudit(new AuditRecord(m_AuditCategory, $"SmsActionController SendSMS done: Result={sendingSmsResult}, Phone={messageData.PhoneNumberTemplate}, GroupId={conditionEvalContext.GroupId}, GraphId={graphId}"));
                // The elapsed time includes building requests and the gateway round trip, in
                // milliseconds.
                m_RrequestToActiveRateControllerData(GetKey(), "SendSms", (DateTime.Now - startTime).TotalMilliseconds);
                return sendingSmsResult;
            }
            catch (Exception e)
            {
                m_Logger.LogError(e, "ActionSmsController.SendMessage");
                // Rethrowing with "throw e" resets the stack trace of the exception seen by
                // callers.
                throw e;
            }
        }

        /// <summary>
        /// Прочитать и обработать полученные сообщения
        /// </summary>
        /// <param name="sender">Таймер</param>
        /// <param name="e">Параметры таймера</param>
        private async void ReadAndProcessSms(Object sender, ElapsedEventArgs e)
        {
            // A local despite the field-style prefix; it is only the log header for this pass.
            string m_LogMessageHeader = "ActionSmsController.ReadAndProcessSms";

            // The timer keeps firing every interval even while a previous pass is awaiting; this
            // flag makes overlapping ticks return at once, so only one pass touches the
            // dictionaries at a time. The check and set are not atomic, so two ticks landing
            // together can both pass.
            if (m_IsInProcess)
                return;

            m_IsInProcess = true;
            try
            {
                // Without the callback nothing found could be acknowledged, so the pass stops
                // before reading and before moving the time gate.
                if (m_RequestToChangeCtxDataStateCallback == null)
                {
                    m_Logger.LogError(new Exception("RequestToChangeCtxDataStateCallback=null"), m_LogMessageHeader);
                    return;
                }

                /*
                 * Вся ищущая по сообщениям логика больше не должна заниматься проверкой пересечения по времени 
                 * с информацией, ранее уже полученной. 
                 * Вместо этого каждый блок с обработкой сообщения должен ранее получить код подтверждения и 
                 * сохранить его в хранилище, а тут, при получении нового сообщения, должен быть произведен поиск текущих кодов 
                 * в сообщении и дальнейшие действия по обработке пришедшего привязанного к коду сообщения - новому блоку.
                 * Все это с одной стороны исключит левые срабатывания на старые сообщения или еще какие, а с другой, обеспечит 
                 * гарантию отсутствия пересечения для кодов разных блоков, т.к. Code генерируется на стороне бэкенда.
                 */

                // Сопоставляет данным соответствующие code
                Dictionary<string, List<Tuple<AckMessageCode, IEnumerable<IConditionEvalCtxDataItem>>>> phoneAckCodes
                    = new Dictionary<string, List<Tuple<AckMessageCode, IEnumerable<IConditionEvalCtxDataItem>>>>();
                // Collects, per sender, the codes found in one message that already have data
                // items. Codes found without data items are parked in m_NotFoundSmsMessages for
                // that sender and retried on later passes.
                Func<string, string, Task> requestDataFromSmsMessage = async (smsFrom, smsMessage) =>
                    {
                        if (!phoneAckCodes.ContainsKey(smsFrom))
                            phoneAckCodes.Add(smsFrom, new List<Tuple<AckMessageCode, IEnumerable<IConditionEvalCtxDataItem>>>());
                        // Найденные коды подтверждения в сообщении
                        List<Tuple<AckMessageCode, IEnumerable<IConditionEvalCtxDataItem>>> codesFoundInMessage = new List<Tuple<AckMessageCode, IEnumerable<IConditionEvalCtxDataItem>>>();
                        // A null or empty message only retries the parked codes; this is how
                        // senders with no new messages are rechecked below.
                        if (!String.IsNullOrEmpty(smsMessage))
                            codesFoundInMessage.AddRange(await m_AckCodeManager.GetAckMessageCodesFoundInString(smsMessage));
                        // Если для данного номера (smsFrom) есть ждущие получения данные, которые не нашлись раньше и 
                        // которые могут только быть найдены в последующих сообщениях - цыклим для каждого
                        if (m_NotFoundSmsMessages.ContainsKey(smsFrom) && m_NotFoundSmsMessages[smsFrom].Count > 0)
                        {
                            // Parked codes are joined with ";" and searched again as one string,
                            // so a code whose data items now exist is picked up without a new
                            // message. The parked list is removed first and only codes still
                            // without data are parked again.
                            codesFoundInMessage.AddRange(await m_AckCodeManager.GetAckMessageCodesFoundInString(
                                String.Join(";", m_NotFoundSmsMessages[smsFrom].Select(x => x.Code))));
                            // очищаем
                            m_NotFoundSmsMessages.Remove(smsFrom);
                        }
                        // Добавляем найденные code (кроме тех, которые не нашли victim-а - это нужно, чтобы results 
                        // можно было привязать в к правильному графу)
                        foreach (var item in codesFoundInMessage)
                            if (item.Item2 == null)
                            {
                                if (!m_NotFoundSmsMessages.ContainsKey(smsFrom))
                                    m_NotFoundSmsMessages.Add(smsFrom, new List<AckMessageCode>());
                                m_NotFoundSmsMessages[smsFrom].Add(item.Item1);
                            }
                            else
                                phoneAckCodes[smsFrom].Add(item);
                    };

                // time gate
                if (!m_TimeGateToReadSms.HasValue)
                    m_TimeGateToReadSms = await m_AckCodeManager.GetOldestMessageCodeTime();

                // Чтение сообщений
                if (m_TimeGateToReadSms.HasValue)
                {
                    List<HistoryData> receivedSmsList = new List<HistoryData>();
                    // Paging continues while the gateway returns a non-negative NextOffset; a
                    // negative value ends the loop, and any error or empty response breaks out
                    // keeping the pages already collected.
                    for (int offset = 0; offset >= 0; )
                    {
                        RALROVO.Core.Rest.RemoteData.GlobalResponse<GetMessageHistoryResponse> response = await m_NotificationGateClient.GetMessageHistory(
                                new RALROVO.Core.Rest.RemoteData.GlobalRequest<GetMessageHistoryRequest>(new RALROVO.Core.Rest.RemoteData.CommonRequest(), 
                                    new GetMessageHistoryRequest() { TypeStringSqlFilter = $"{HistoryDataType.SmsReceived.ToString()}", WhenDatetimeSqlFilter = new[] { $">{m_TimeGateToReadSms.Value.ToString("dd.MM.yyyy HH:mm:ss")}" } }));
                        if (response == null || response.Result == null || response.Data == null)
                        {
                            m_Logger.LogError(new Exception("Receive sms response return Result=null"), m_LogMessageHeader);
                            break;
                        }
                        if (response.Result.Code != 0)
                        {
                            m_Logger.LogError(new Exception($"Receive sms response return Error: {response.Result.ToString()}"), m_LogMessageHeader);
                            break;
                        }
                        offset = response.Data.NextOffset;
                        receivedSmsList.AddRange(response.Data.Items);
                    }
                    if (receivedSmsList.Count > 0)
                    {
                        m_Logger.LogTrace("Start sms processing, sms count = " + receivedSmsList.Count + "; " + m_LogMessageHeader);
                        // The gate moves to the newest received timestamp, so the next tick asks
                        // only for messages strictly after it; messages sharing that exact second
                        // but arriving later are not requested again.
                        m_TimeGateToReadSms = receivedSmsList.OrderBy(hst => hst.When).Last().When;

                        foreach (var sms in receivedSmsList)
                        {
                            m_Logger.LogTrace("sms parsing: " + sms.Message + "; " + m_LogMessageHeader);
                            await requestDataFromSmsMessage(sms.From, sms.Message);
                        }
                    }

                    // Проверяем не найденные ранее data по сообщению, данные могли придти 
                    // в сообщении недавно проверенном
                    String[] notFoundNumbers = m_NotFoundSmsMessages.Keys.Where(x => !phoneAckCodes.Keys.Contains(x) /* для тех номеров, по которым не производилась выборка выше 
                        или сообщения, на этот номер, не присылались - в них ничего не изменилось, но надо проверить по прошлым */
                            ).ToArray();
                    foreach (String number in notFoundNumbers)
                        await requestDataFromSmsMessage(number, null);

                    // Формирование списка
                    var requestPhonesData = phoneAckCodes.Where(x => x.Value != null && x.Value.Count > 0 && x.Value.Any(y => y.Item2.Count() > 0)).ToArray();
                    foreach (KeyValuePair<string, List<Tuple<AckMessageCode, IEnumerable<IConditionEvalCtxDataItem>>>> phoneData in requestPhonesData)
                    {
                        // get user by phone
                        Domain2Client domainWrapperSecured = m_Domain2Client;
                        GetUserBaseInfoRequest ds2UserInfoRequest = new GetUserBaseInfoRequest() { AppId = m_Domain2Credentials.AppId };
                        ds2UserInfoRequest.SetAuthInfoRaw(m_Domain2Credentials.GetAuthInfoRaw());
                        ds2UserInfoRequest.Filter = new List<KeyValuePair<string, object>>() {
                            new KeyValuePair<string, object>("UserInfoDetail.Phone",
                                // Ищем по последним 9-ти цифрам - это достаточная длина, чтобы найти однознаначно 
                                // и в той же время позволяет найти номер независимо от семерки.
                                "%" + (phoneData.Key.Length <= SmsPhoneNumberMinNumbersForUserSearch ? phoneData.Key : phoneData.Key.Substring(phoneData.Key.Length - SmsPhoneNumberMinNumbersForUserSearch)))};
                        GetUserBaseInfoResponse ds2UserInfoResponse = await domainWrapperSecured.GetUserBaseInfoAsync(ds2UserInfoRequest);
                        UserInfoBase[] userInfoCollection = ds2UserInfoResponse?.GetUserInfo();
                        if (ds2UserInfoResponse == null || ds2UserInfoResponse.GlobalResult == null || userInfoCollection == null)
                        {
                            m_Logger.LogError(new Exception("DomainWrapperClient.Ds2GetUserInfo response return Result=null"), m_LogMessageHeader);
                        }
                        else if (ds2UserInfoResponse.GlobalResult.Result != 0)
                        {
                            m_Logger.LogError(new Exception($"DomainWrapperClient.Ds2GetUserInfo response return Error: {ds2UserInfoResponse.GlobalResult.Result.ToString()}"), m_LogMessageHeader);
                        }
                        else if (userInfoCollection.Length != 1)
                        {
                            m_Logger.LogError(new Exception($"DomainWrapperClient.Ds2GetUserInfo User was not found. Count={userInfoCollection.Length}; Phone={phoneData.Key}"), m_LogMessageHeader);
                            m_Audit.WriteAudit(new AuditRecord(m_AuditCategory, $"SmsActionController ReceiveSMS - user not found: Count={userInfoCollection.Length}; Phone={phoneData.Key}"));
                        }
                        else
                        {
                            m_Logger.LogTrace("user found for phone: " + phoneData.Key + "; " + m_LogMessageHeader);
                            m_Audit.WriteAudit(new AuditRecord(m_AuditCategory, $"SmsActionController ReceiveSMS - sms parsed and user found: Phone={phoneData.Key}, User={userInfoCollection[0].Guid.Value}"));

                            // request to change ctx data
                            var codesDistinct = phoneData.Value.DistinctBy(x => x.Item1.Code).Where(x => x.Item2.Count() > 0);
                            foreach (var code in codesDistinct)
                            {
                                m_Logger.LogTrace("sms process done, CtxData data are going to send to change: " + code.Item2.Count() + "; " + m_LogMessageHeader);
                                // The code is removed from the manager only when the state change
                                // succeeds; on false it stays stored and can be matched again by a
                                // later message.
                                if (await m_RequestToChangeCtxDataStateCallback.Invoke(code.Item2, userInfoCollection[0].UserInfoBaseData.FullyQualifiedName))
                                {
                                    m_Logger.LogInformation($"sms code successfully processed: {code.Item1.Code}, CtxDataCount: {code.Item2.Count()}");
                                    await m_AckCodeManager.RemoveAckMessageCode(code.Item1.Code);
                                }
                                else
                                    m_Logger.LogWarning($"sms code was not processed, because request to change return FALSE: {code.Item1.Code}, CtxDataCount: {code.Item2.Count()}");
                            }
                        }

                        // active rate counter
                        m_RrequestToActiveRateControllerData(GetKey(), "RecievedSmsCount", receivedSmsList.Count);
                    }
                }
            }
            catch (Exception exp)
            {
                m_Logger.LogError(exp, m_LogMessageHeader);
            }
            finally
            {
                // Cleared in finally so an exception or early return never leaves later ticks
                // blocked forever.
                m_IsInProcess = false;
            }
        }
    }
}
