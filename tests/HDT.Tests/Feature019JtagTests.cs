/*
 * Drives the JTAG form and its controller through private fields and handlers. Open sets the
 * instruction encoding and the data-bit count, and Byte reaches a data byte cell in the grid's
 * second row. The tests write and refresh the data register, reset and convert it, check that the
 * buttons follow the DBReady state, and round-trip the form data through BinaryFormatter. DialogOf
 * runs an action that opens a modal window, closes that window from a timer and reports what it
 * showed.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using LANLETRA.HDT.Features.JtagFeature;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.HDTLib;
using Syncfusion.Windows.Forms.Grid;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Part 019 JTAG through its controller and form as the program creates them.
	/// </summary>
	public class Feature019JtagTests
	{
		/// <summary>
		/// Reads a private field of the form, cast to the expected type.
		/// </summary>
		static T Field<T>(FrmJtag frm, string name)
		{
			return (T)typeof(FrmJtag).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frm);
		}

		/// <summary>
		/// Invokes a private handler by name and discards its result.
		/// </summary>
		static void Call(FrmJtag frm, string name, params object[] args)
		{
			typeof(FrmJtag).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frm, args);
		}

		/// <summary>
		/// Row 2 holds the data bytes; with 16 or 12 data bits the grid has four columns, and
		/// columns 3 and 4 hold the bytes.
		/// </summary>
		static HDTGridTextBoxObject Byte(FrmJtag frm, int col)
		{
			return Field<HDTGridControl>(frm, "gcJtag")[2, col].Tag as HDTGridTextBoxObject;
		}

		/// <summary>Runs act, closing the first dialog it opens; returns that dialog's message text (or its type name).</summary>
		static string DialogOf(Action act)
		{
			string text = null;
			// A Windows Forms timer ticks through the message loop that the modal dialog's
			// ShowDialog pumps, so it fires while act is still blocked in that dialog.
			Timer t = new Timer();
			t.Interval = 100;
			t.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
					if (f.Modal)
					{
						// The type name is the fallback result when the window has no other string
						// field.
						text = f.GetType().Name;
						// The message is taken as a non-null private string field that differs
						// from the window caption; the last such field found wins.
						foreach (FieldInfo fi in f.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
							if (fi.FieldType == typeof(string) && fi.GetValue(f) != null && (string)fi.GetValue(f) != f.Text)
								text = (string)fi.GetValue(f);
						// Closing the modal window ends ShowDialog, so act can return.
						f.Close();
						return;
					}
			};
			t.Start();
			// The timer is stopped in finally so it cannot close a dialog opened later; if no
			// modal window appears the result stays null.
			try { act(); }
			finally { t.Stop(); t.Dispose(); }
			return text;
		}

		static FrmJtag Open(string encoding, long bits)
		{
			// Each form gets its own new controller.
			FrmJtag frm = new FrmJtag("JTAG", new JtagController());
			Field<Syncfusion.Windows.Forms.Tools.MaskedEditBox>(frm, "tbEncoding").Text = encoding;
			Field<Syncfusion.Windows.Forms.Tools.IntegerTextBox>(frm, "tbDataBits").IntegerValue = bits;
			return frm;
		}

		[Fact]
		public void WriteSendsTheDataAndRefreshShowsTheCapturedRegister()
		{
			using (FrmJtag frm = Open("05", 16))
			{
				Assert.Equal(4, Field<HDTGridControl>(frm, "gcJtag").ColCount);
				Byte(frm, 3).Data = "12";
				Byte(frm, 4).Data = "34";
				// Write shifts 12 34 into the data register.
				Call(frm, "nodeController_WriteAllClick", null, new HDTFeatureControllerArgs());
				Byte(frm, 3).Data = "ab";
				// Refresh shifts in the grid's current bytes (ab in column 3) and shows what the
				// previous scan left, 12 34.
				Call(frm, "nodeController_ReadClick", null, new HDTFeatureControllerArgs());
				Assert.Equal("12", Byte(frm, 3).Data);
				Assert.Equal("34", Byte(frm, 4).Data);

				// Reset before Refresh shifts in zeros and still captures what the last scan left.
				Field<CheckBox>(frm, "cbResetRefresh").Checked = true;
				Call(frm, "nodeController_ReadClick", null, new HDTFeatureControllerArgs());
				// Trace: this reset refresh shifts in zeros and captures the ab shifted in by the
				// earlier refresh.
				Assert.Equal("ab", Byte(frm, 3).Data);
				Call(frm, "nodeController_ReadClick", null, new HDTFeatureControllerArgs());
				// The next refresh shows the zeros that the reset refresh shifted in, displayed as
				// 0.
				Assert.Equal("0", Byte(frm, 3).Data);
			}
		}

		[Fact]
		public void AnEmptyEncodingGivesTheInvalidValuesMessage()
		{
			// An empty encoding makes Refresh show the message instead of scanning.
			using (FrmJtag frm = Open("", 8))
				Assert.Equal("Invalid values for Encoding and/or Data Bits",
					DialogOf(() => Call(frm, "nodeController_ReadClick", null, new HDTFeatureControllerArgs())));
		}

		[Fact]
		public void ResetZeroesTheBytesAndConvertOpensTheBitmapView()
		{
			using (FrmJtag frm = Open("05", 16))
			{
				Byte(frm, 3).Data = "12";
				// The cell button at row 2, column 2 resets the data bytes to 0.
				Call(frm, "gcJtag_CellButtonClicked", null, new GridCellButtonClickedEventArgs(2, 2));
				Assert.Equal("0", Byte(frm, 3).Data);
				Assert.True(Field<Button>(frm, "buDisplayBits").Enabled);
				// Convert opens the bitmap view modally, so DialogOf closes it and returns its
				// type name.
				Assert.Equal("HDTBitmapForm", DialogOf(() => Call(frm, "buDisplayBits_Click", null, EventArgs.Empty)));
			}
		}

		[Fact]
		public void ButtonsAreDisabledWhileInHDTDebugMode()
		{
			JTagOperation.EnterHDTDebugModeAll();
			using (FrmJtag frm = new FrmJtag("JTAG", new JtagController()))
			{
				// While the cores are in HDT debug mode, the controller's buttons start disabled.
				Assert.False(frm.HDTFeatureController.ButtonsEnabled);
				// The DBReady handler enables the buttons when all lines are low and disables them
				// when all are high.
				Call(frm, "JTagOperation_OnDBReadyAssertedAll", DBReadyState.ALL_LOW);
				Assert.True(frm.HDTFeatureController.ButtonsEnabled);
				Call(frm, "JTagOperation_OnDBReadyAssertedAll", DBReadyState.ALL_HIGH);
				Assert.False(frm.HDTFeatureController.ButtonsEnabled);
				frm.Close();
			}
		}

		[Fact]
		public void SavedInstructionLoadsBack()
		{
			MemoryStream jtag = new MemoryStream();
			using (FrmJtag frm = Open("1f", 12))
			{
				Byte(frm, 3).Data = "a";
				Byte(frm, 4).Data = "bc";
				new BinaryFormatter().Serialize(jtag, frm.FormData);
			}
			jtag.Position = 0;
			// The empty encoding and zero bits show that the loaded data, not Open, sets encoding
			// and columns.
			using (FrmJtag frm = Open("", 0))
			{
				frm.FormData = (FormDataObject)new BinaryFormatter().Deserialize(jtag);
				Assert.Equal("1f", Field<Syncfusion.Windows.Forms.Tools.MaskedEditBox>(frm, "tbEncoding").Text);
				Assert.Equal(4, Field<HDTGridControl>(frm, "gcJtag").ColCount);
				Assert.Equal("a", Byte(frm, 3).Data);
				Assert.Equal("bc", Byte(frm, 4).Data);
			}
		}
	}
}
