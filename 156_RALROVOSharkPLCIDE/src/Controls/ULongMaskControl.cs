/*
 * Edits two 64-bit masks through eight ByteView rows, one per byte: a true bit is set in AndMask,
 * a null bit is set in NopMask and a false bit is clear in both. Sync runs both ways. Setting
 * either dependency property rewrites every ByteView, and any ByteView bit change rebuilds both
 * properties from all eight bytes. The m_InternalUpdate flag stops each direction from
 * re-triggering the other. Six template buttons turn every bit in one state into another.
 */
using System.Collections.Generic;
using System.Linq;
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
        /// <summary>
        /// Both masks bind two-way by default and resync the whole grid whenever either one
        /// changes.
        /// </summary>
        public static readonly DependencyProperty AndMaskProperty =
                DependencyProperty.Register("AndMask", typeof(ulong), typeof(ULongMaskControl),
                new FrameworkPropertyMetadata((ulong)0,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => { (d as ULongMaskControl).UpdateMaskView(); }));

        public static readonly DependencyProperty NopMaskProperty =
            DependencyProperty.Register("NopMask", typeof(ulong), typeof(ULongMaskControl),
            new FrameworkPropertyMetadata((ulong)0,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (d, e) => { (d as ULongMaskControl).UpdateMaskView(); }));

        public ulong AndMask
        {
            get { return (ulong)GetValue(AndMaskProperty); }
            set { SetValue(AndMaskProperty, value); }
        }

        public ulong NopMask
        {
            get { return (ulong)GetValue(NopMaskProperty); }
            set { SetValue(NopMaskProperty, value); }
        }

        static ULongMaskControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ULongMaskControl), new FrameworkPropertyMetadata(typeof(ULongMaskControl)));
        }

        private ByteView[] m_MaskView;
        /// <summary>
        /// Set while one sync direction runs; UpdateMaskView and UpdateProperties return at once
        /// when it is set, which breaks the loop between property callbacks and ByteView
        /// notifications.
        /// </summary>
        private volatile bool m_InternalUpdate;

        /// <summary>
        /// ByteView i holds bits 8i to 8i+7, and any bit notification from it triggers a full
        /// rebuild of both masks.
        /// </summary>
        public ULongMaskControl()
        {
            List<ByteView> list = new List<ByteView>();

            for (int i = 0; i < 8; i++)
            {
                ByteView item = new ByteView(i);

                item.PropertyChanged += (s, e) => { UpdateProperties(); };

                list.Add(item);
            }

            m_MaskView = list.ToArray();
        }

        /// <summary>
        /// Shows the grid in the items part and ties each button to one state swap; the zero-to-one
        /// button, for example, turns every false bit true.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            (GetTemplateChild("PART_MaskItemsControl") as ItemsControl).ItemsSource = m_MaskView;

            (GetTemplateChild("PART_ZeroToNotDefinedButton") as Button).Click += (s, e) =>
            {
                ChangeBitsValue(false, null);
            };

            (GetTemplateChild("PART_ZeroToOneButton") as Button).Click += (s, e) =>
            {
                ChangeBitsValue(false, true);
            };

            (GetTemplateChild("PART_NotDefinedToZeroButton") as Button).Click += (s, e) =>
            {
                ChangeBitsValue(null, false);
            };

            (GetTemplateChild("PART_NotDefinedToOneButton") as Button).Click += (s, e) =>
            {
                ChangeBitsValue(null, true);
            };

            (GetTemplateChild("PART_OneToZeroButton") as Button).Click += (s, e) =>
            {
                ChangeBitsValue(true, false);
            };

            (GetTemplateChild("PART_OneToNotDefinedButton") as Button).Click += (s, e) =>
            {
                ChangeBitsValue(true, null);
            };
        }

        private void UpdateMaskView()
        {
            if (m_InternalUpdate) return;

            m_InternalUpdate = true;

            for (int i = 0; i < m_MaskView.Length; i++)
            {
                // Byte i of each mask goes to ByteView i. AndMask 0x0100 gives byte 1 an andMask
                // of 0x01, so its Bit0 (absolute bit 8) turns true.
                byte andMask = (byte)((AndMask >> (i * 8)) & 0xFF);
                byte nopMask = (byte)((NopMask >> (i * 8)) & 0xFF);

                m_MaskView[i].SetMasks(andMask, nopMask);
            }

            m_InternalUpdate = false;
        }

        private void UpdateProperties()
        {
            if (m_InternalUpdate) return;

            m_InternalUpdate = true;

            ulong andMask = 0;
            ulong nopMask;

            for (int i = 0; i < m_MaskView.Length; i++)
            {
                // Gathers true bits byte by byte, least significant byte first, so a true Bit0 in
                // ByteView 1 adds 0x0100.
                byte bits = m_MaskView[i].GetMask(true);

                andMask |= (ulong)bits << (8 * i);
            }

            // The AndMask callback returns early because the flag is still set, so the grid is not
            // rewritten from the new AndMask paired with the old NopMask.
            AndMask = andMask;

            nopMask = 0;

            for (int i = 0; i < m_MaskView.Length; i++)
            {
                byte bits = m_MaskView[i].GetMask(null);

                nopMask |= (ulong)bits << (8 * i);
            }

            NopMask = nopMask;

            m_InternalUpdate = false;
        }

        /// <summary>
        /// Each ByteView notifies once per changed bit, so a single click can rebuild both masks up
        /// to 64 times.
        /// </summary>
        private void ChangeBitsValue(bool? from, bool? to)
        {
            foreach (var item in m_MaskView)
            {
                item.ChangeBitsValue(from, to);
            }
        }
    }
}
