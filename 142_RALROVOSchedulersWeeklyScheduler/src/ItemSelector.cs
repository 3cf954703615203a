/*
 * Shows one flat button per Item in a single horizontal row and remembers which item is active.
 * GenerateButtons rebuilds the row and sizes the control to fit it. A click or SetActiveButton
 * goes through Activate, which gives the active button a thick border and all other buttons a thin
 * one.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace RALROVO.Schedulers.WeeklyScheduler
{
	/// <summary>
	/// A row of buttons, one per selectable item (written from TPGValueSelector, its caller).
	/// No item is active until a button is clicked (raising ItemSelected) or SetActiveButton
	/// picks one (raising nothing).
	/// </summary>
	public class ItemSelector : System.Windows.Forms.UserControl
	{
		public delegate void OnItemSelected(object selected_value);
		public event OnItemSelected ItemSelected;

		public class Item
		{
			public object Value;
			public string Label;
			public Color Color;

			public Item(object value, string label, Color color)
			{
				Value = value;
				Label = label;
				Color = color;
			}
		}

		private const int Margin_ = 8;
		private ArrayList m_buttons = new ArrayList();
		private Size m_button_size = new Size(64, 40);
		private Item m_active_item;

		public Size ButtonSize
		{
			get { return m_button_size; }
			set { m_button_size = value; }
		}

		public Item ActiveItem
		{
			get { return m_active_item; }
		}

		public void GenerateButtons(ArrayList items)
		{
			RemoveAllButtons();
			foreach (Item item in items)
			{
				Button b = new Button();
				b.Size = m_button_size;
				// Buttons sit edge to edge. With the default 64-pixel width and a margin of 8, the
				// third button (Count 2) starts at x = 8 + 2 * 64 = 136.
				b.Location = new Point(Margin_ + m_buttons.Count * m_button_size.Width, Margin_);
				b.Text = item.Label;
				b.BackColor = item.Color;
				b.FlatStyle = FlatStyle.Flat;
				b.Tag = item;
				b.Click += new EventHandler(button_Click);
				m_buttons.Add(b);
				Controls.Add(b);
			}
			// The margin is added on both sides, so three buttons give a width of 2 * 8 + 3 * 64 =
			// 208 and a height of 2 * 8 + 40 = 56.
			Width = 2 * Margin_ + m_buttons.Count * m_button_size.Width;
			Height = 2 * Margin_ + m_button_size.Height;
		}

		public void RemoveAllButtons()
		{
			foreach (Button b in m_buttons)
			{
				Controls.Remove(b);
				b.Dispose();
			}
			m_buttons.Clear();
			// Because the old buttons are gone, a rebuild always starts with no active item.
			m_active_item = null;
		}

		public void SetActiveButton(object value)
		{
			foreach (Button b in m_buttons)
				if ((b.Tag as Item).Value != null && (b.Tag as Item).Value.Equals(value))
					Activate(b.Tag as Item);
		}

		private void Activate(Item item)
		{
			m_active_item = item;
			foreach (Button b in m_buttons)
				b.FlatAppearance.BorderSize = b.Tag == item ? 3 : 1;
		}

		private void button_Click(object sender, EventArgs e)
		{
			Item item = (sender as Button).Tag as Item;
			Activate(item);
			if (ItemSelected != null)
				ItemSelected(item.Value);
		}
	}
}
