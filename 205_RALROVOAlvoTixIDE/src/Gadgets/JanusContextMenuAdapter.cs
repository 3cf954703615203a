using System;
using System.Collections;

using Northwoods.Go;
using Janus.Windows.UI.CommandBars;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
    /// <summary>
    /// Decorates another context-menu handler and adds a static lookup of menus keyed by handler
    /// type and view.
    /// </summary>
    public class JanusContextMenuAdapter : IJanusContextMenuHandler
    {
#region Двойные ключи

        /// <summary>
        /// Это тип, который будет использоваться в качестве ключа в Хеш-таблице
        /// Внутри содержит два ключа в виде ссылок
        /// </summary>
        private class DoubleKeys
        {
            /// <summary>
            /// Ключ номер 1
            /// </summary>
            private object m_A = null;
            /// <summary>
            /// Ключ номер 2
            /// </summary>
            private object m_B = null;

            /// <summary>
            /// Конструктор
            /// </summary>
            /// <param name="A"></param>
            /// <param name="B"></param>
            public DoubleKeys(object A, object B)
            {
                m_A = A;
                m_B = B;
            }

            /// <summary>
            /// Метод сравнения
            /// </summary>
            /// <param name="obj"></param>
            /// <returns></returns>
            public override bool Equals(object obj)
            {
                bool ok = false;
                // Проверяем тип
                DoubleKeys k = obj as DoubleKeys;
                if (k != null)
                {
                    // Если типа верный, проверяем все поля
                    ok = k.m_A.Equals(m_A) && k.m_B.Equals(m_B);
                }
                return ok;
            }

            public override int GetHashCode()
            {
                // XOR of the two hashes; equal keys always give equal hashes, which the Hashtable
                // needs.
                return m_A.GetHashCode() ^ m_B.GetHashCode();
            }
        }
#endregion

        /// <summary>
        /// Shared by all adapters, so a menu set for one type and view is seen by every adapter
        /// wrapping a handler of that type.
        /// </summary>
        private static Hashtable m_Hashtable = new Hashtable();

        /// <summary>
        /// Вот это и есть Хешта. Куда записывается одно контекстное меню, которое выдает объект
        /// и будет использоваться тогда, когда будет вестись замена оригинального контекстного
        /// меню на выдаваемое вьюхой. 
        /// </summary>

        /// <summary>
        /// Вот это - декорируемый объект
        /// </summary>
        private IJanusContextMenuHandler m_Handler = null;

        // декорируем объект
        public JanusContextMenuAdapter(IJanusContextMenuHandler hnd)
        {
            m_Handler = hnd;
        }

        /// <summary>
        /// Возвращает контекстное меню из Хешта, если оно есть
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public UIContextMenu GetActualContextMenu(GoView view)
        {
            UIContextMenu menu = null;
            // Это - ключ для запроса Хешта
            DoubleKeys key = new DoubleKeys(m_Handler.GetType(), view);
            // Returns null when no menu was registered for this pair.
            menu = m_Hashtable[key] as UIContextMenu;

            return menu;
        }

        /// <summary>
        /// Устанавливает определенное контекстное меню для указанного конкретного типа формы
        /// (по сути - шлюза к списку Хешей)
        /// </summary>
        /// <param name="view"></param>
        /// <param name="type"></param>
        /// <param name="menu"></param>
        public static void SetContextMenu(GoView view, Type type, UIContextMenu menu)
        {
            // Еще раз это - ключ для запроса Хешта
            DoubleKeys key = new DoubleKeys(type, view);
            // Setting again for the same pair replaces the earlier menu.
            m_Hashtable[key] = menu;
        }

#region Здесь все в точности как в декорируемом объекте

        public event EventHandler ContextCommandHandled = null;
        
        public void OnMenuPopUp(object sender, EventArgs e)
        {
            m_Handler.OnMenuPopUp(sender, e);
        }

        public void OnMenuCommand(object sender, string e)
        {
            m_Handler.OnMenuCommand(sender, e);
            // Raised after the wrapped handler has run; with no subscriber the event is null and
            // this call throws.
            ContextCommandHandled(this, new EventArgs());
        }
#endregion
    }
}
