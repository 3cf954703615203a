/*
 * Dialog logic for three mutually exclusive upload options backed by one byte: 0 means all, 1
 * means panels and images, and 2 means panels. Setting an option to true selects its code, while
 * setting it to false leaves the code unchanged. Every set publishes the result again. The
 * constructor publishes 0, so the dialog has a result before any input.
 */
using System.Windows;

using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.ApplicationModel.View.Controls;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class SelectItemsForUpload : DialogLogicBase<byte>
    {
		private byte m_Result;

		public bool UploadAll
		{
			get
            {
				return m_Result == 0;
            }
			set
            {
				if(value)
                {
					m_Result = 0;
                }
				UpdateResult();
			}
		}

		public bool UploadPanelsAndImages
		{
			get
			{
				return m_Result == 1;
			}
			set
			{
				if (value)
				{
					m_Result = 1;
				}
				UpdateResult();
			}
		}

		public bool UploadPanels
		{
			get
			{
				return m_Result == 2;
			}
			set
			{
				if (value)
				{
					m_Result = 2;
				}
				UpdateResult();
			}
		}

		public SelectItemsForUpload()
        {
			UpdateResult();
		}

		private void UpdateResult()
        {
			HasResult = true;
			Result = m_Result;
		}
    }
}
