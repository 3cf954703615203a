/*
 * Edits a pair of 64-bit masks, AndMask and NopMask, as 64 three-state bits shown in eight
 * ByteView rows, highest byte first. Changing either dependency property splits it into bytes and
 * pushes them into the rows through UpdateMaskView. A bit change in any row rebuilds both masks
 * through UpdateProperties. The two directions share m_InternalUpdate so that neither re-enters
 * the other. The template's buttons swap every bit of one state to another across all rows.
 */
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.SharkPLC.IDE.Controls
{
    [TemplatePart(Name = "PART_MaskItemsControl", Type = typeof(ItemsControl))]
    [TemplatePart(Name = "PART_ZeroToNotDefinedButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_ZeroToOneButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_NotDefinedToZeroButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_NotDefinedToOneButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_OneToZeroButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_OneToNotDefinedButton", Type = typeof(Button))]
    public class ULongMaskControl : Control
    {
        private ByteView[] m_MaskView;
        /// <summary>
        /// Set while one direction of sync runs, so the other returns at once. Without it, writing
        /// AndMask inside UpdateProperties would reset the rows from the old NopMask.
        /// </summary>
        private volatile bool m_InternalUpdate = false;

        public static readonly DependencyProperty AndMaskProperty;
        public static readonly DependencyProperty NopMaskProperty;

        public ulong AndMask
        {
            get => (ulong)GetValue(AndMaskProperty);
            set => SetValue(AndMaskProperty, value);
        }

        public ulong NopMask
        {
            get => (ulong)GetValue(NopMaskProperty);
            set => SetValue(NopMaskProperty, value);
        }

        static ULongMaskControl()
        {
            AndMaskProperty = DependencyProperty.Register("AndMask", typeof(ulong), typeof(ULongMaskControl),
                new FrameworkPropertyMetadata((ulong)0,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => (d as ULongMaskControl).UpdateMaskView()));

            NopMaskProperty = DependencyProperty.Register("NopMask", typeof(ulong), typeof(ULongMaskControl),
                new FrameworkPropertyMetadata((ulong)0,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => (d as ULongMaskControl).UpdateMaskView()));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(ULongMaskControl), new FrameworkPropertyMetadata(typeof(ULongMaskControl)));
        }

        public ULongMaskControl()
        {
            var bytes = new ByteView[8];
            for (int i = 0; i < bytes.Length; ++i)
            {
                var view = new ByteView(i);

                // Every bit change in a row reaches here, including those raised by SetMasks. The
                // guard drops the ones that happen during UpdateMaskView.
                view.PropertyChanged += (s, e) => { UpdateProperties(); };
                // Byte i goes to slot 7 - i, so the items control lists byte 7 (bits 56 to 63)
                // first and byte 0 last.
                bytes[7 - i] = view;
            }

            m_MaskView = bytes;
        }

        /// <summary>
        /// Each part is looked up by name and cast with as, so the template must supply all seven
        /// parts with the declared types.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            (GetTemplateChild("PART_MaskItemsControl") as ItemsControl).ItemsSource = m_MaskView;
            (GetTemplateChild("PART_ZeroToNotDefinedButton") as Button).Click += (s, e) => ChangeBitsValue(false, null);
            (GetTemplateChild("PART_ZeroToOneButton") as Button).Click += (s, e) => ChangeBitsValue(false, true);
            (GetTemplateChild("PART_NotDefinedToZeroButton") as Button).Click += (s, e) => ChangeBitsValue(null, false);
            (GetTemplateChild("PART_NotDefinedToOneButton") as Button).Click += (s, e) => ChangeBitsValue(null, true);
            (GetTemplateChild("PART_OneToZeroButton") as Button).Click += (s, e) => ChangeBitsValue(true, false);
            (GetTemplateChild("PART_OneToNotDefinedButton") as Button).Click += (s, e) => ChangeBitsValue(true, null);
        }

        private void UpdateMaskView()
        {
            if (m_InternalUpdate)
                return;

            m_InternalUpdate = true;

            for (int i = 0; i < m_MaskView.Length; ++i)
            {
                // Byte i holds bits 8i to 8i+7. For example, AndMask 0x0100 gives andMask 1 at i =
                // 1, which is pushed to m_MaskView[6].
                byte andMask = (byte)((AndMask >> i * 8) & 255);
                byte nopMask = (byte)((NopMask >> i * 8) & 255);

                m_MaskView[7 - i].SetMasks(andMask, nopMask);
            }

            m_InternalUpdate = false;
        }

        private void UpdateProperties()
        {
            if (m_InternalUpdate)
                return;

            m_InternalUpdate = true;

            // A true bit in a row sets the matching and-mask bit, a null bit sets the nop-mask
            // bit, and false sets neither.
            ulong andMask = 0;
            for (int i = 0; i < m_MaskView.Length; ++i)
            {
                byte mask = (byte)(m_MaskView[7 - i].GetMask(true));
                andMask |= (ulong)mask << i * 8;
            }
            AndMask = andMask;

            ulong nopMask = 0;
            for (int i = 0; i < m_MaskView.Length; ++i)
            {
                byte mask = (byte)(m_MaskView[7 - i].GetMask(null));
                nopMask |= (ulong)mask << i * 8;
            }
            NopMask = nopMask;

            m_InternalUpdate = false;
        }

        private void ChangeBitsValue(bool? from, bool? to)
        {
            foreach (var bytes in m_MaskView)
            {
                // Each row raises a notice per changed bit, so both masks are rebuilt once for
                // every bit a click changes.
                bytes.ChangeBitsValue(from, to);
            }
        }
    }
}
