using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.Core.Logging;
using RALROVO.Core.Extensions;
using System.Collections;
using System.Threading;

namespace RALROVO.ApplicationModel.Infrastructure {

    /// <summary>Предоставляет адрес взаимодействия с контекстом коммуникации на момент выполнения.</summary>
    [DebuggerDisplay("change, act = {m_ActivationCount}, name = {ChangeName}")]
    public class ChangeContext : ActivityContextBase {
        /// <summary>Текущий контекст изменения, <c>null</c> при его отсуствии.</summary>
        public static ChangeContext Current {
            // The outermost change context; CurrentInnermost gives the deepest.
            get { return ActivityContext.Current.OfType<ChangeContext>().FirstOrDefault(); }
        }

        /// <summary>
        /// Текущий контекст изменения, <c>null</c> при его отсутствии.
        /// При наличии вложенных контекстов изменения, результатом будет самый глубинный из текущих.
        /// </summary>
        public static ChangeContext CurrentInnermost {
            get { return ActivityContext.Current.OfType<ChangeContext>().LastOrDefault(); }
        }
        
        /// <summary>Имя изменения в контексте коммуникации.</summary>
        public string ChangeName { get; private set; }
        
        public IDocumentContext Context { get; private set; }

        /// <summary>Создает новый экземпляр <see cref="ChangeContext"/>.</summary>
        /// <param name="changeName">Имя изменения в контексте коммуникации.</param>
        public ChangeContext(string changeName) {
            ChangeName = changeName;
        }

        /// <inheritdoc />
        public override bool ExtendsLifetime => true;

        /// <summary>Вызывает дополнительные действия при завершении контекста.</summary>
        protected override void DisposeCore() {
            // Handlers are dropped after one call so a repeated DisposeCore raises nothing.
            ContextDisposed?.Invoke(this);
            ContextDisposed = null;
        }

        public override string ToString() {
            return $"change, act = {m_ActivationCount}, Name = {ChangeName}";
        }

        /// <summary>Возникает при завершении контекста.</summary>
        public event Action<ChangeContext> ContextDisposed;
    }

    /// <summary>Предоставляет адрес взаимодействия с контекстом клонирования графа объектов текущего домена.</summary>
    [DebuggerDisplay("cloning, act = {m_ActivationCount}")]
    public class CloningContext : ActivityContextBase {
        /// <inheritdoc />
        public override bool ExtendsLifetime => false;

        /// <summary>Словарь копий объектов. Ключ - оригинальный объект.</summary>
        public Dictionary<object, object> Original2CopyMap { get; private set; }

        /// <summary>Словарь объектов с отложенным связыванием. Ключ - оригинальный объект, значение - действия для постановки в очередь связывания.</summary>
        public Dictionary<object, List<Action<object>>> NotFoundMap { get; private set; }

        /// <summary>Текущий контекст клонирования графа объектов текущего домена.</summary>
        public static CloningContext Current {
            get { return ActivityContext.Current.OfType<CloningContext>().FirstOrDefault(); }
        }

        /// <summary>Текущий контекст клонирования графа объектов текущего домена.</summary>
        public static CloningContext CurrentInnermost {
            get { return ActivityContext.Current.OfType<CloningContext>().LastOrDefault(); }
        }

        /// <summary>Добавляет соответствие между оригинальным объектом и его копией.</summary>
        public void AddOriginal2CopyMapping(object original, object copy) {
            // Only the first mapping for an original counts; later copies are ignored and do not
            // rerun queued actions.
            if (!Original2CopyMap.ContainsKey(original)) {
                Original2CopyMap.Add(original, copy);
                if (NotFoundMap.ContainsKey(original)) {
                    // Queued actions stay in NotFoundMap after running; they cannot run again
                    // because the key is now mapped.
                    NotFoundMap[original].ForEach(action => action(copy));
                }
            }
        }

        /// <summary>
        /// Выполняет действие, связывающее копию объекта для его домена с уже существующим в домене объектом.
        /// Если копия объекта отсутствует, действие ставится в очередь на выполнение до появления копии объекта обратившегося.
        /// По сути является базовым механизмом построения копии графа объектов за счет связывания их между собой по мере публикации сообщений.
        /// </summary>
        /// <param name="original">Объект оригинала.</param>
        /// <param name="fillInAction">Действие, связывающее копию объекта для его домена с уже существующим в домене объектом.</param>
        public void FillInLazily(object original, Action<object> fillInAction) {
            // Runs at once if the copy exists; otherwise waits until AddOriginal2CopyMapping
            // registers it.
            if (!Original2CopyMap.ContainsKey(original))
                NotFoundMap.GetCreate(original).Add(fillInAction);
            else
                fillInAction(Original2CopyMap[original]);
        }

        /// <summary>Создает новый экземпляр <see cref="CloningContext"/>.</summary>
        public CloningContext() {
            Original2CopyMap = new Dictionary<object, object>();
            NotFoundMap = new Dictionary<object, List<Action<object>>>();
        }

        /// <summary>Вызывает дополнительные действия при завершении контекста.</summary>
        protected override void DisposeCore() {
            // Maps are nulled on dispose, so mapping calls after that throw.
            Original2CopyMap = null;
            NotFoundMap = null;
        }

        public override string ToString() {
            return $"cloning, act = {m_ActivationCount}";
        }
    }

    /// <summary>Предоставляет контекст выполнения команды.</summary>
    [DebuggerDisplay("command, act = {m_ActivationCount}, cmd = {Command.Name}, cancel = {HasCancel}")]
    public class CommandContext : ActivityContextBase, ICommandable {
        private Dictionary<string, object> m_Workspace = new Dictionary<string, object>();
        private RALROVO.ApplicationModel.Lookup.LookupBase m_Lookup;
        public RoutedCommand Command { get; private set; }
        public CancellationTokenSource CancelationSource { get; private set; }
        public bool HasCancel => CancelationSource != null;
        /// <summary>Whether the command was cancelled (its handlers skip their work then).</summary>
        public bool IsCanceled() => CancelationSource != null && CancelationSource.IsCancellationRequested;

        public static CommandContext Current {
            get { return ActivityContext.Current.OfType<CommandContext>().FirstOrDefault(); }
        }

        /// <summary>
        /// Текущий контекст команды, <c>null</c> при его отсутствии.
        /// При наличии вложенных контекстов команд, результатом будет самый глубинный из текущих.
        /// </summary>
        public static CommandContext CurrentInnermost {
            get { return ActivityContext.Current.OfType<CommandContext>().LastOrDefault(); }
        }

        /// <summary>
        /// Outermost command's token, or None when there is no command or no cancellation.
        /// </summary>
        public static CancellationToken CurrentToken =>
            Current?.CancelationSource?.Token ?? CancellationToken.None;

        public static IDictionary<string, object> CurrentWorkspace =>
            Current?.m_Workspace ?? m_EmptyDictionary; 
        /// <summary>
        /// Shared fallback returned when no command is current; writes to it are seen by all such
        /// callers.
        /// </summary>
        private static IDictionary<string, object> m_EmptyDictionary = new Dictionary<string, object>();

        public IDictionary<string, object> Workspace => m_Workspace;

        public CommandContext(RoutedCommand commandId, bool emmitCancelCommand) {
            Command = commandId;
            // Lookup registration and the cancel command are made only when not nested in an
            // internal activity; otherwise the lookup stays null and DisposeCore does nothing.
            if (!InternalActivityContext.IsActive) { // только напрямую, т.к. мы можем быть в контексте опубликованного события
                if(emmitCancelCommand) {
                    CancelationSource = new CancellationTokenSource();
                    Commands = new[] {
                        new RoutedCommandModel<object>(Definitions.Commands.BaseCommands.Cancel, (__unused) => 
                        {
                            // Cancels only if this command is among the currently active command
                            // contexts.
                            if(ActivityContext.Current.OfType<CommandContext>().Select(c=>c.Command).Distinct().ToList().Contains(Command))
                               CancelationSource.Cancel();
                        }, 
                        (__unused) =>
                        {
                            return CancelationSource!=null&&!CancelationSource.IsCancellationRequested;
                        })
                    };
                }
                // Send blocks until the UI context has registered the lookup, so it exists when
                // the constructor returns.
                GlobalContext.UIContext.Send((object state) => {
                    GlobalContext.LookupManager.ModulesLookup.AddChild(m_Lookup=GlobalContext.LookupManager.GetLookup(this, true));						
                }, null );	           	                
            }
        }

        /// <summary>Вызывает дополнительные действия при завершении контекста.</summary>
        protected override void DisposeCore() {
            // The cancellation source is disposed only when a lookup was registered.
            if (m_Lookup != null)
                GlobalContext.UIContext.Send((object state) => {
                    GlobalContext.LookupManager.ModulesLookup.RemoveChild(m_Lookup);
                    CancelationSource?.Dispose();                  
                }, null);
        }

        /// <inheritdoc />
        public override bool ExtendsLifetime => true;

        public override string ToString() {
            return $"CContext[{Command.Name}]+cancel[{HasCancel}]+{m_ActivationCount}";
        }

        public IEnumerable<ICommand> Commands { get; private set; }
    }

    /// <summary>Предоставляет адрес информационного контекста.</summary>
    [DebuggerDisplay("diagnostics, act = {m_ActivationCount}, obj = {m_Object}, objtype = {m_ObjectType}, time = {m_Time}")]
    public class DiagnosticContext : ActivityContextBase {
        private readonly RalrovoTraceSource m_TargetTrace;
        private static readonly RalrovoTraceSource m_CommandHandlerTrace = TraceManager.Get("command", "handler", "statistics", "debug");

        private readonly string m_Object;
        private readonly string m_ObjectType;
        private readonly long m_Time;

        private DiagnosticContext(RalrovoTraceSource targetTrace, string objectType, string @object) {
            // A null trace source falls back to the shared command-handler trace.
            m_TargetTrace = targetTrace ?? m_CommandHandlerTrace;
            // Timestamp in Stopwatch ticks; dividing the elapsed ticks by Frequency gives seconds,
            // e.g. 5,000,000 ticks at 10,000,000 per second is 0.5 s.
            m_Time = Stopwatch.GetTimestamp();
            m_Object = @object;
            m_ObjectType = objectType;
            m_TargetTrace.TraceInformation("{0} {1} is about to execute .. ", objectType, @object);
        }

        /// <summary>Вызывает дополнительные действия при завершении контекста.</summary>
        protected override void DisposeCore() {
            m_TargetTrace.TraceInformation("{0} {1} executed: {2} sec .. ", m_ObjectType, m_Object, (Stopwatch.GetTimestamp() - m_Time) / (double)Stopwatch.Frequency);
        }

        /// <inheritdoc />
        public override bool ExtendsLifetime {
            get {
                return true;
            }
        }

        /// <summary>Создает новый экземпляр <see cref="DiagnosticContext"/>.</summary>
        /// <param name="reg">Информация о команде.</param>
        public static DiagnosticContext Create(RoutedCommand reg) {
            return new DiagnosticContext(null, "Command", reg.Name);
        }

        /// <summary>Создает новый экземпляр <see cref="DiagnosticContext"/>.</summary>
        /// <param name="targetTrace">Целевой трейс источник информационного контекста.</param>
        /// <param name="reg">Информация о команде.</param>
        public static DiagnosticContext Create(RalrovoTraceSource targetTrace, RoutedCommand reg) {
            return new DiagnosticContext(targetTrace, "Command", reg.Name);
        }

        /// <summary>Создает новый экземпляр <see cref="DiagnosticContext"/>.</summary>
        /// <param name="objectType">Наименование типа объекта.</param>
        /// <param name="objectId">Наименование объекта.</param>
        public static DiagnosticContext Create(String objectType, String objectId) {
            return new DiagnosticContext(null, objectType, objectId);
        }

        /// <summary>Создает новый экземпляр <see cref="DiagnosticContext"/>.</summary>
        /// <param name="targetTrace">Целевой трейс источник информационного контекста.</param>
        /// <param name="objectType">Наименование типа объекта.</param>
        /// <param name="objectId">Наименование объекта.</param>
        public static DiagnosticContext Create(RalrovoTraceSource targetTrace, String objectType, String objectId) {
            return new DiagnosticContext(targetTrace, objectType, objectId);
        }

        public override string ToString() {
            return $"diagnostic, act = {m_ActivationCount}, obj = {m_Object}, objType = {m_ObjectType}, time = {m_Time}";
        }
    }

    /// <summary>Предоставляет адрес взаимодействия с контекстом текущего процесса десериализации объекта.</summary>
    [DebuggerDisplay("deserialization, act = {m_ActivationCount}")]
    public class DeserializationContext : ActivityContextBase {
        /// <summary>Текущий контекст текущего процесса десериализации объекта.</summary>
        public static DeserializationContext Current {
            get { return ActivityContext.Current.OfType<DeserializationContext>().FirstOrDefault(); }
        }

        /// <summary>Создает новый экземпляр <see cref="DeserializationContext"/>.</summary>
        public DeserializationContext() {
        }

        /// <summary>Вызывает дополнительные действия при завершении контекста.</summary>
        protected override void DisposeCore() {
        }

        /// <inheritdoc />
        public override bool ExtendsLifetime {
            get {
                return false;
            }
        }

        public override string ToString() {
            return $"deserialization, act = {m_ActivationCount}";
        }
    }

    /// <summary>Представляет контекст, предполагающий продолжение события, инициированного ранее со стороны пользователя.</summary>
    [DebuggerDisplay("internal, act = {m_ActivationCount}")]
    public class InternalActivityContext : ActivityContextBase {
        /// <summary>Признак наличия контекста.</summary>
        public static bool IsActive {
            // True when any internal activity context is current, at any nesting depth.
            get { return ActivityContext.Current.Any(x => x is InternalActivityContext); }
        }

        /// <summary>Создает новый экземпляр <see cref="InternalActivityContext"/>.</summary>
        public InternalActivityContext() {
        }

        /// <summary>Вызывает дополнительные действия при завершении контекста.</summary>
        protected override void DisposeCore() {
        }

        /// <inheritdoc />
        public override bool ExtendsLifetime {
            get {
                return false;
            }
        }

        public override string ToString() {
            return $"internal, act = {m_ActivationCount}";
        }
    }
}
