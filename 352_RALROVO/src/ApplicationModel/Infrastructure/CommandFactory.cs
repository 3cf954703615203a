/*
 * Builds ICommand objects for routed commands out of plain delegates, in three groups: handlers
 * that take only the command parameter, handlers that also get the contract objects a
 * ContractCommand gathers, and handlers bound to one fixed target object. Overloads that take a
 * CategoryDefinition[] capture that array in a closure, so every later handler call sees the array
 * given at creation. Target and category overloads feed into the parameter-only overloads, which
 * build RoutedCommandModel. Contract overloads build ContractCommand, and compound overloads hand
 * the work to a part collection's Build.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// Has no fields; each method returns a newly built command object and keeps nothing between
    /// calls.
    /// </summary>
    public static class CommandFactory
    {
        #region 1-level commands

        #region TParam

        /// <summary>
        /// The execute step is a no-op, so the command's only effect is its can-execute answer. It
        /// is built through the three-argument RoutedCommandModel constructor, which gets no
        /// after-execute or before-execute handler.
        /// </summary>
        public static ICommand ModifyCanExecute<Tparam>(RoutedCommand command, Func<Tparam, bool> canExecuteHandler)
        {
            #region verification
            #endregion
            return new RoutedCommandModel<Tparam>(command,
                                                  param => { },
                                                  canExecuteHandler);
        }

        /// <summary>
        /// Same as the overload above, but the predicate also gets the captured categories; e.g.
        /// with array C, a query for parameter 5 calls canExecuteHandler(C, 5).
        /// </summary>
        public static ICommand ModifyCanExecute<Tparam>(RoutedCommand command, CategoryDefinition[] categories, Func<CategoryDefinition[], Tparam, bool> canExecuteHandler)
        {
            #region verification
            #endregion
            return new RoutedCommandModel<Tparam>(command,
                                                  param => { },
                                                  p => canExecuteHandler(categories, p));
        }

        /// <summary>
        /// Both delegates reach RoutedCommandModel unchanged, so a null given here arrives at the
        /// model as null.
        /// </summary>
        public static ICommand Create<TParam>(RoutedCommand command, Action<TParam> executeHandler, Func<TParam, bool> canExecuteHandler)
        {
            #region verification
            #endregion
            return new RoutedCommandModel<TParam>(command, executeHandler, canExecuteHandler);
        }

        /// <summary>
        /// Only the can-execute delegate is adapted to bind categories; executeHandler passes
        /// through as given.
        /// </summary>
        public static ICommand Create<TParam>(RoutedCommand command, CategoryDefinition[] categories, Action<TParam> executeHandler, Func<CategoryDefinition[], TParam, bool> canExecuteHandler)
        {
            #region verification
            #endregion
            return new RoutedCommandModel<TParam>(command, executeHandler, p => canExecuteHandler(categories, p));
        }


        #region with after and before handlers

        /// <summary>
        /// The four handlers go to the five-argument RoutedCommandModel constructor in the order
        /// execute, after-execute, can-execute, before-execute. This parameter order matches it,
        /// and the guard and finalizer factories below fill the same positions.
        /// </summary>
        public static ICommand Create<Tparam>(RoutedCommand command,
                                              Action<Tparam> executeHandler,
                                              Action<Tparam> afterExecuteHandler,
                                              Func<Tparam, bool> canExecuteHandler,
                                              Func<Tparam, bool> beforeExecuteHandler)
        {
            #region verification
            #endregion
            return new RoutedCommandModel<Tparam>(command, executeHandler, afterExecuteHandler, canExecuteHandler, beforeExecuteHandler);
        }

        /// <summary>
        /// Category variant: the same captured array is put first in both predicate calls, while
        /// the two actions need no categories and pass through as given.
        /// </summary>
        public static ICommand Create<Tparam>(RoutedCommand command,
                                              CategoryDefinition[] categories,
                                              Action<Tparam> executeHandler,
                                              Action<Tparam> afterExecuteHandler,
                                              Func<CategoryDefinition[], Tparam, bool> canExecuteHandler,
                                              Func<CategoryDefinition[], Tparam, bool> beforeExecuteHandler)
        {
            #region verification
            #endregion
            return new RoutedCommandModel<Tparam>(command, executeHandler, afterExecuteHandler, p => canExecuteHandler(categories, p), p => beforeExecuteHandler(categories, p));
        }
        #endregion

        #region guards

        /// <summary>
        /// создает команду, предназначенную для добавления вычислений в цепь обработки команд
        /// </summary>
        /// <typeparam name="TParam">тип параметра команды</typeparam>
        /// <param name="command">БФК</param>
        /// <param name="beforeExecuteHandler">работа, проводимая до основной команды</param>
        /// <returns>созданную команду, которую потом можно добавить строительному CommandColl</returns>
        public static ICommand CreateGuard<TParam>(RoutedCommand command, Func<TParam, bool> beforeExecuteHandler = null)
        {
            // A guard adds no execute or after-execute work and always reports executable, so in a
            // chain it adds only beforeExecuteHandler, which may be null.
            return new RoutedCommandModel<TParam>(command, _ => { }, null, _ => true, beforeExecuteHandler);
        }

        /// <summary>
        /// создает команду, предназначенную для добавления вычислений в цепь обработки команд
        /// </summary>
        /// <typeparam name="TParam">тип параметра команды</typeparam>
        /// <param name="command">БФК</param>
        /// <param name="beforeExecuteHandler">работа, проводимая до основной команды</param>
        /// <returns>созданную команду, которую потом можно добавить строительному CommandColl</returns>
        public static ICommand CreateGuard<TParam>(RoutedCommand command, CategoryDefinition[] categories, Func<CategoryDefinition[], TParam, bool> beforeExecuteHandler = null)
        {
            // A null beforeExecuteHandler stays null instead of being wrapped, because a wrapper
            // around null would fail when invoked; the explicit cast gives the conditional
            // expression a delegate type.
            return new RoutedCommandModel<TParam>(command, _ => { }, null, _ => true,
                                                  beforeExecuteHandler != null ? p => beforeExecuteHandler(categories, p) : (Func<TParam, bool>)null);
        }

        /// <summary>
        /// создает команду, предназначенную для заключительных польз эффектов в цепи обработки команд
        /// </summary>
        /// <typeparam name="Tparam">тип параметра команды</typeparam>
        /// <param name="command">БФК</param>
        /// <param name="afterExecuteHandler">работа, проводимая после основной команды</param>
        /// <returns>созданную команду, которую потом можно добавить строительному CommandColl</returns>
        public static ICommand CreateFinalizer<Tparam>(this RoutedCommand command, Action<Tparam> afterExecuteHandler = null)
        {
            // Declared as an extension on RoutedCommand, so it can be called as
            // command.CreateFinalizer<T>(...). The command does only after-execute work, with
            // can-execute always true and no before handler.
            return new RoutedCommandModel<Tparam>(command, _ => { }, afterExecuteHandler, _ => true, null);
        }

        #endregion guards

        #region composite

        public static ICommand CreateCompound<Tparam>(RoutedCommand command, CommandPartColl<Tparam> commandParts, Func<Tparam, bool> canExecuteHandler)
        {
            // CommandPartColl.Build closes the collection's pending segment and returns the
            // composite command, so the collection itself is changed by this call.
            return commandParts.Build(command, canExecuteHandler);
        }
        public static ICommand CreateCompound<Tparam>(RoutedCommand command, CategoryDefinition[] categories, CommandPartColl<Tparam> commandParts, Func<CategoryDefinition[], Tparam, bool> canExecuteHandler)
        {
            // Only the can-execute test gets the categories; the parts collection never sees them.
            return commandParts.Build(command, p => canExecuteHandler(categories, p));
        }

        #endregion composite
        #endregion TParam

        #region TContract = IGlobalContract

        /// <summary>
        /// создает команду, предназначенную для модификации метода кан экзекьют другой команды, чтобы ...
        /// </summary>
        /// <typeparam name="Tcontract">тип контракта, по которому фильтруем</typeparam>
        /// <typeparam name="Tparam">тип простого параметра команды</typeparam>
        /// <param name="id">БФК</param>
        /// <param name="canExecute">лямбда, говорящая о том, можно ли выполнить команду в контексте данных</param>
        /// <returns>созданную команду, которую потом можно добавить строительному CommandColl</returns>
        public static ICommand ModifyCanExecute<Tcontract, Tparam>(string lookupkey, RoutedCommand id, Func<IEnumerable<Tcontract>, Tparam, bool> canExecute)
            where Tcontract : class
        {
            // Calls the six-argument contract Create with no after or before handler, so the
            // command adds only its contract-based can-execute test.
            return Create(lookupkey, id, (tc, parameter) => { },/*execute пустышка*/ null, canExecute, null);
        }

        /// <summary>
        /// создает команду, предназначенную для модификации метода кан экзекьют другой команды, чтобы ...
        /// </summary>
        /// <typeparam name="Tcontract">тип контракта, по которому фильтруем</typeparam>
        /// <typeparam name="Tparam">тип простого параметра команды</typeparam>
        /// <param name="id">БФК</param>
        /// <param name="canExecute">лямбда, говорящая о том, можно ли выполнить команду в контексте данных</param>
        /// <returns>созданную команду, которую потом можно добавить строительному CommandColl</returns>
        public static ICommand ModifyCanExecute<Tcontract, Tparam>(string lookupkey, RoutedCommand id, CategoryDefinition[] categories, Func<CategoryDefinition[], IEnumerable<Tcontract>, Tparam, bool> canExecute)
            where Tcontract : class
        {
            // The seven-argument overload it calls binds categories into canExecute.
            return Create(lookupkey, id, categories, (tc, parameter) => { }/*execute пустышка*/, null, canExecute, null);
        }

        /// <summary>
        /// создает команду, предназначенную для одного уровня цепи команд, обрабатывающей данные в контексте
        /// </summary>
        /// <typeparam name="Tcontract">тип контракта, по которому фильтруем</typeparam>
        /// <typeparam name="Tparam">тип простого параметра команды</typeparam>
        /// <param name="id">БФК</param>
        /// <param name="execute">собственно выполняется в рамках запуска лямбда</param>
        /// <param name="canExecute">лямбда, говорящая о том, можно ли выполнить команду в контексте данных</param>
        /// <returns>созданную команду, которую потом можно добавить строительному CommandColl</returns>
        public static ICommand Create<Tcontract, Tparam>(string lookupkey, RoutedCommand id, Action<IEnumerable<Tcontract>, Tparam> execute, Func<IEnumerable<Tcontract>, Tparam, bool> canExecute) where Tcontract : class
        {
            // Passes null after and before handlers, which the full overload accepts and hands on
            // as null.
            return Create(lookupkey, id, execute, null, canExecute, null);
        }

        /// <summary>
        /// создает команду, предназначенную для одного уровня цепи команд, обрабатывающей данные в контексте
        /// </summary>
        /// <typeparam name="Tcontract">тип контракта, по которому фильтруем</typeparam>
        /// <typeparam name="Tparam">тип простого параметра команды</typeparam>
        /// <param name="id">БФК</param>
        /// <param name="execute">собственно выполняется в рамках запуска лямбда</param>
        /// <param name="canExecute">лямбда, говорящая о том, можно ли выполнить команду в контексте данных</param>
        /// <returns>созданную команду, которую потом можно добавить строительному CommandColl</returns>
        public static ICommand Create<Tcontract, Tparam>(string lookupkey, RoutedCommand id, CategoryDefinition[] categories, Action<IEnumerable<Tcontract>, Tparam> execute, Func<CategoryDefinition[], IEnumerable<Tcontract>, Tparam, bool> canExecute) where Tcontract : class
        {
            // The nulls stay null through the category adapter, which only wraps non-null
            // predicates.
            return Create(lookupkey, id, categories, execute, null, canExecute, null);
        }

        #region with after and before handlers

        /// <summary>
        /// Builds a ContractCommand whose delegates share one captured local, currentTargets, that
        /// holds the contract objects to act on. The can-execute delegate fills it from the
        /// command's TargetsSnapshot while it still holds the EmptyTargets sentinel. The other
        /// delegates read whatever it holds at that moment, so if execution happens before any
        /// can-execute query, the handlers receive EmptyTargets.
        /// </summary>
        public static ICommand Create<Tcontract, Tparam>(string lookupkey, RoutedCommand id,
            Action<IEnumerable<Tcontract>, Tparam> execute,
            Action<IEnumerable<Tcontract>, Tparam> afterExecute,
            Func<IEnumerable<Tcontract>, Tparam, bool> canExecute,
            Func<IEnumerable<Tcontract>, Tparam, bool> beforeExecute)
            where Tcontract : class
        {
            #region verification
            #endregion

            // Declared before construction so the can-execute lambda can capture the variable; it
            // refers to the built command only once the constructor has returned.
            ContractCommand<Tcontract, Tparam> result = null;

            // The sentinel start value. The check in the can-execute delegate uses == on an
            // interface type, which compares references, so only this exact instance counts as not
            // yet filled; an empty snapshot does not.
            IEnumerable<Tcontract> currentTargets = ContractCommand<Tcontract, Tparam>.EmptyTargets;

            result = new ContractCommand<Tcontract, Tparam>(lookupkey,
                                                     id,
                                                     _result => { currentTargets = ContractCommand<Tcontract, Tparam>.EmptyTargets; },
                                                     x =>
                                                     {
                                                         #region verification
                                                         #endregion

                                                         // execute is called directly, so callers must supply
                                                         // a non-null one; the ModifyCanExecute overloads
                                                         // pass a no-op.
                                                         execute.Invoke(currentTargets, x);
                                                     },
                                                     afterExecute != null ? x =>
                                                     {
                                                         #region verification
                                                         #endregion

                                                         afterExecute.Invoke(currentTargets, x);
                                                     } : (Action<Tparam>)null,
                                                     x => {

                                                         #region verification
                                                         #endregion

                                                         // The snapshot is taken once per cycle: after a
                                                         // reset, the first query stores
                                                         // result.TargetsSnapshot, and later queries reuse it
                                                         // until the reset callback runs again.
                                                         if (currentTargets == ContractCommand<Tcontract, Tparam>.EmptyTargets)
                                                         {
                                                             currentTargets = result.TargetsSnapshot;
                                                         }
                                                         // A null canExecute means always executable. The
                                                         // test runs after the snapshot step, so targets are
                                                         // captured even then.
                                                         return canExecute == null || canExecute(currentTargets, x); 
                                                     },
                                                     beforeExecute != null ? x => beforeExecute(currentTargets, x) : (Func<Tparam, bool>)null
                                                         );
            return result;
        }

        public static ICommand Create<Tcontract, Tparam>(string lookupkey, RoutedCommand id,
            CategoryDefinition[] categories,
            Action<IEnumerable<Tcontract>, Tparam> execute,
            Action<IEnumerable<Tcontract>, Tparam> afterExecute,
            Func<CategoryDefinition[], IEnumerable<Tcontract>, Tparam, bool> canExecute,
            Func<CategoryDefinition[], IEnumerable<Tcontract>, Tparam, bool> beforeExecute)
            where Tcontract : class
        {
            // Binds categories into the predicates but keeps null predicates null, so the called
            // overload's null handling still applies: can-execute counts as true and
            // before-execute is left out. execute and afterExecute pass through unchanged.
            return Create(lookupkey, id, execute, afterExecute,
                          canExecute != null ? (tc, par) => canExecute(categories, tc, par) : (Func<IEnumerable<Tcontract>, Tparam, bool>)null,
                          beforeExecute != null ? (tc, par) => beforeExecute(categories, tc, par) : (Func<IEnumerable<Tcontract>, Tparam, bool>)null);
        }

        #endregion

        /// <summary>
        /// аналог ICommand.CreateCompound только для ConrtactCommand-ов
        /// </summary>
        /// <typeparam name="Tcontract">тип контракта</typeparam>
        /// <param name="command">БФК</param>
        /// <param name="commandParts">колекция частей команд для выполнения отдычельных зананий</param>
        /// <param name="canExecuteHandler">метод который обявляет можно ли выполнять команду</param>
        /// <returns>ссылку на строящуюся команду</returns>
        public static ICommand CreateCompound<Tcontract>(string lookupkey,  RoutedCommand command, ContractCommandPartColl<Tcontract, object> commandParts,
                                             Func<IEnumerable<Tcontract>, object, bool> canExecuteHandler)
            where Tcontract : class
        {
            // Fixes the parameter type to object for commands whose parameter is untyped;
            // ContractCommandPartColl.Build does the assembly.
            return commandParts.Build(lookupkey, command, canExecuteHandler);
        }
        public static ICommand CreateCompound<Tcontract>(string lookupkey, RoutedCommand command, CategoryDefinition[] categories, ContractCommandPartColl<Tcontract, object> commandParts,
                                             Func<CategoryDefinition[], IEnumerable<Tcontract>, object, bool> canExecuteHandler) 
            where Tcontract : class
        {
            // Categories are bound into the predicate before it reaches Build.
            return commandParts.Build(lookupkey, command, (tc, par) => canExecuteHandler(categories, tc, par));
        }

        /// <summary>
        /// аналог ICommand.CreateCompound только для ConrtactCommand-ов
        /// </summary>
        /// <typeparam name="Tcontract">тип контракта</typeparam>
        /// <typeparam name="Tparam">тип параметра команды</typeparam>
        /// <param name="command">БФК</param>
        /// <param name="commandParts">колекция частей команд для выполнения отдычельных зананий</param>
        /// <param name="canExecuteHandler">метод который обявляет можно ли выполнять команду</param>
        /// <returns>ссылку на строящуюся команду</returns>
        public static ICommand CreateCompound<Tcontract, Tparam>(string lookupkey, RoutedCommand command,  ContractCommandPartColl<Tcontract, Tparam> commandParts,
                                             Func<IEnumerable<Tcontract>, Tparam, bool> canExecuteHandler) 
            where Tcontract : class
        {
            // Typed-parameter form; the predicate is handed to Build unchanged.
            return commandParts.Build(lookupkey, command, canExecuteHandler);
        }
        public static ICommand CreateCompound<Tcontract, Tparam>(string lookupkey, RoutedCommand command, CategoryDefinition[] categories, ContractCommandPartColl<Tcontract, Tparam> commandParts,
                                             Func<CategoryDefinition[], IEnumerable<Tcontract>, Tparam, bool> canExecuteHandler) 
            where Tcontract : class
        {
            // Same binding of categories as the untyped variant above.
            return commandParts.Build(lookupkey, command, (tc, par) => canExecuteHandler(categories, tc, par));
        }

        #endregion TContract = IGlobalContract

        #region TTarget = object

        #region with int parameter

        public static ICommand Create<Ttarget, Tparam>(RoutedCommand command, Ttarget target, Action<Ttarget, Tparam> exec, Func<Ttarget, Tparam, bool> canexec) where Ttarget : class
        {
            // Closes over target so every execute and can-execute call receives that same
            // instance; exec and canexec are called as given, with no null substitution.
            return Create(command,
                              (Tparam param) =>
                              {
                                  exec(target, param);
                              },
                              (Tparam param) =>
                              {
                                  return canexec(target, param);
                              });
        }

        public static ICommand Create<Ttarget, Tparam>(RoutedCommand command, CategoryDefinition[] categories, Ttarget target, Action<Ttarget, Tparam> exec, Func<CategoryDefinition[],Ttarget, Tparam, bool> canexec) where Ttarget : class
        {
            // Calls the category Create<TParam>, which binds categories into the can-execute
            // wrapper.
            return Create(command,
                              categories,
                              (Tparam param) =>
                              {
                                  exec(target, param);
                              },
                              (CategoryDefinition[] cat, Tparam param) =>
                              {
                                  // cat is the array bound by that overload, so canexec sees
                                  // exactly the categories given here.
                                  return canexec(cat, target, param);
                              });
        }
        #endregion

        #region with after and before handlers

        public static ICommand Create<Ttarget, Tparam>(RoutedCommand command,
                                              Ttarget target,
                                              Action<Ttarget, Tparam> executeHandler,
                                              Action<Ttarget, Tparam> afterExecuteHandler,
                                              Func<Ttarget, Tparam, bool> canExecuteHandler,
                                              Func<Ttarget, Tparam, bool> beforeExecuteHandler)
            where Ttarget : class
        {
            #region verification

            // Null handlers are replaced by no-ops and always-true predicates, because the
            // wrappers below call them unconditionally. E.g. passing only executeHandler gives a
            // command whose can-execute and before-execute both return true.
            executeHandler = executeHandler ?? ((_target, param) => { });
            afterExecuteHandler = afterExecuteHandler ?? ((_target, param) => { });
            canExecuteHandler = canExecuteHandler ?? ((_target, param) => true);
            beforeExecuteHandler = beforeExecuteHandler ?? ((_target, param) => true);

            #endregion verification

            // All four wrappers are non-null, so the model always gets every handler, including a
            // no-op after-execute.
            return Create(command,
                              (Tparam param) =>
                              {
                                  executeHandler(target, param);
                              },
                              (Tparam param) =>
                              {
                                  afterExecuteHandler(target, param);
                              },
                              (Tparam param) =>
                              {
                                  return canExecuteHandler(target, param);
                              },
                              (Tparam param) =>
                              {
                                  return beforeExecuteHandler(target, param);
                              });
        }

        public static ICommand Create<Ttarget, Tparam>(RoutedCommand command,
                                              CategoryDefinition[] categories,
                                              Ttarget target,
                                              Action<Ttarget, Tparam> executeHandler,
                                              Action<Ttarget, Tparam> afterExecuteHandler,
                                              Func<CategoryDefinition[], Ttarget, Tparam, bool> canExecuteHandler,
                                              Func<CategoryDefinition[], Ttarget, Tparam, bool> beforeExecuteHandler)
            where Ttarget : class
        {
            #region verification

            executeHandler = executeHandler ?? ((_target, param) => { });
            afterExecuteHandler = afterExecuteHandler ?? ((_target, param) => { });
            // Same defaults as the overload above; the default predicates ignore their categories
            // argument.
            canExecuteHandler = canExecuteHandler ?? ((_cat, _target, param) => true);
            beforeExecuteHandler = beforeExecuteHandler ?? ((_cat, _target, param) => true);

            #endregion verification

            // The category Create<TParam> binds categories, so cat inside these wrappers is that
            // same array.
            return Create(command,
                              categories,
                              (Tparam param) =>
                              {
                                  executeHandler(target, param);
                              },
                              (Tparam param) =>
                              {
                                  afterExecuteHandler(target, param);
                              },
                              (CategoryDefinition[] cat, Tparam param) =>
                              {
                                  return canExecuteHandler(cat, target, param);
                              },
                              (CategoryDefinition[] cat, Tparam param) =>
                              {
                                  return beforeExecuteHandler(cat, target, param);
                              });
        }
        #endregion

        public static ICommand CreateCompound<Ttarget, Tparam>(RoutedCommand command, Ttarget target, ItemCommandPartColl<Ttarget, Tparam> commandParts, Func<Ttarget, Tparam, bool> canExecuteHandler) where Ttarget : class
        {
            // ItemCommandPartColl.Build gets the target along with the predicate and builds the
            // compound command.
            return commandParts.Build(command, target, canExecuteHandler);
        }
        public static ICommand CreateCompound<Ttarget, Tparam>(RoutedCommand command, CategoryDefinition[] categories, Ttarget target, ItemCommandPartColl<Ttarget, Tparam> commandParts, Func<CategoryDefinition[], Ttarget, Tparam, bool> canExecuteHandler) where Ttarget : class
        {
            // Only the predicate is adapted: categories are bound, and the target argument that
            // Build supplies is passed on.
            return commandParts.Build(command, target, (_target, param) => canExecuteHandler(categories, _target, param));
        }

        #endregion TTarget = object

        #endregion
    }
}
