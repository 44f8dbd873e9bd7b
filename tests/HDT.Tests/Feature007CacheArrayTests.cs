using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using LANLETRA.HDT.Features.CacheArrayFeature;
using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.CacheArrays;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.Memory;
using LANLETRA.HDT.Functions.PCB;
using LANLETRA.HDT.Functions.Registers;
using LANLETRA.HDT.HDTLib;
using Syncfusion.Windows.Forms.Grid;
using Xunit;

namespace LANLETRA.HDT.Tests
{
	/// <summary>
	/// Part 007 cache arrays and cache-line translators through their controllers and forms as the program creates them.
	/// </summary>
	public class Feature007CacheArrayTests
	{
		const ulong Address = 0x201040;	// D-cache index 0x41

		static object Field(object target, string name)
		{
			Type t = target.GetType();
			while (t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance) == null)
				t = t.BaseType;
			return t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
		}

		/// <summary>Runs a form's event handler as the control's event does.</summary>
		static void Handler(object target, string name, EventArgs e)
		{
			Type t = target.GetType();
			while (t.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance) == null)
				t = t.BaseType;
			t.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { null, e });
		}

		static HDTFeatureControllerArgs At(int node, int core)
		{
			HDTFeatureControllerArgs e = new HDTFeatureControllerArgs();
			e.currentNode = node;
			e.currentCore = core;
			return e;
		}

		/// <summary>A field of a read cache line as its grid cell shows it ("X" hex); setting it edits the cell.</summary>
		static string Get(CacheData line, CacheDisplayField[] fields, string name)
		{
			CacheDisplayField f = fields.First(x => x.Name == name);
			return line.Data.GetBits(f.StartBit, f.EndBit).ToString("X");
		}

		static void Set(CacheData line, CacheDisplayField[] fields, string name, ulong value)
		{
			CacheDisplayField f = fields.First(x => x.Name == name);
			line.Data.SetBits(value, f.StartBit, f.EndBit);
			line.SetDirty(f.FieldIndex);
		}

		static CacheData Line(CacheArrayController c, int node, int core, int line)
		{
			return (CacheData)c.Data(node, core)[line];
		}

		/// <summary>Runs action while closing the message boxes it shows; returns their texts.</summary>
		internal static List<string> ClosingBoxes(Action action)
		{
			List<string> texts = new List<string>();
			Timer timer = new Timer { Interval = 100 };
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
				{
					texts.Add(string.Join("|", f.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
						.Where(x => x.FieldType == typeof(string)).Select(x => (string)x.GetValue(f))));
					f.Close();
				}
			};
			timer.Start();
			try { action(); }
			finally { timer.Dispose(); }
			return texts;
		}

		/// <summary>Selects the node/core and reads it, as the combo boxes and Refresh do.</summary>
		static void Read(Form frm, int node, int core)
		{
			Handler(frm, "nodeCoreController_SelectedNodeCoreChanged", At(node, core));
			Handler(frm, "nodeCoreController_ReadClick", At(node, core));
		}

		static FrmCacheSubFields TagAForm(DCacheTagAController ctrl, string index)
		{
			FrmCacheSubFields frm = new FrmCacheSubFields("DCache Tag A Array", ctrl);
			((GridControlBase)Field(frm, "gcStartIndex"))[1, 1].Text = index;
			((GridControlBase)Field(frm, "gcIndexCount"))[1, 1].Text = "1";
			return frm;
		}

		[Fact]
		public void EditedLinesAreWrittenToTheCoreToAllCoresAndToAllNodes()
		{
			JTagOperation.EnterHDTDebugModeAll();
			DCacheTagAController ctrl = new DCacheTagAController();
			using (FrmCacheSubFields frm = TagAForm(ctrl, "42"))
			{
				Read(frm, 0, 0);
				Assert.Equal(2, ctrl.Data(0, 0).Count);	// one line per way
				Set(Line(ctrl, 0, 0, 1), ctrl.Fields, "Tag", 0x1BCDEF1);
				Handler(frm, "nodeCoreController_WriteClick", At(0, 0));
				Read(frm, 0, 1);
				Assert.Equal("0", Get(Line(ctrl, 0, 1, 1), ctrl.Fields, "Tag"));
				Read(frm, 0, 0);
				Assert.Equal("1BCDEF1", Get(Line(ctrl, 0, 0, 1), ctrl.Fields, "Tag"));

				Set(Line(ctrl, 0, 0, 0), ctrl.Fields, "Tag", 0x1234567);
				Handler(frm, "nodeCoreController_AllCoresWriteClick", At(0, 0));	// only the change
				Read(frm, 0, 1);
				Assert.Equal(new[] { "1234567", "0" }, ctrl.Data(0, 1).Cast<CacheData>().Select(l => Get(l, ctrl.Fields, "Tag")));
				Handler(frm, "nodeCoreController_AllNodesWriteAllClick", At(0, 0));	// every line
				Read(frm, 1, 1);
				Assert.Equal(new[] { "1234567", "1BCDEF1" }, ctrl.Data(1, 1).Cast<CacheData>().Select(l => Get(l, ctrl.Fields, "Tag")));
			}
		}

		[Fact]
		public void AStartIndexOrCountAboveTheMaximumIsClampedWithAMessage()
		{
			JTagOperation.EnterHDTDebugModeAll();
			using (FrmCacheSubFields frm = TagAForm(new DCacheTagAController(), "3FF"))
			{
				((GridControlBase)Field(frm, "gcIndexCount"))[1, 1].Text = "3FF";
				List<string> boxes = ClosingBoxes(delegate
				{
					Handler(frm, "gcStartIndex_CurrentCellDeactivated", new GridCurrentCellDeactivatedEventArgs());
					Handler(frm, "gcIndexCount_CurrentCellDeactivated", new GridCurrentCellDeactivatedEventArgs());
				});
				Assert.Equal("1FF", ((GridControlBase)Field(frm, "gcStartIndex"))[1, 1].Text);
				Assert.Equal("200", ((GridControlBase)Field(frm, "gcIndexCount"))[1, 1].Text);
				Assert.Contains(boxes, b => b.Contains("Start Index must be equal or less then 0x1FF"));
				Assert.Contains(boxes, b => b.Contains("Number of Indexes must be equal or less then 0x200"));
			}
		}

		[Fact]
		public void AnEmptyStartIndexOrCountIsLeftAsItIs()
		{
			JTagOperation.EnterHDTDebugModeAll();
			using (FrmCacheSubFields frm = TagAForm(new DCacheTagAController(), ""))
			{
				((GridControlBase)Field(frm, "gcIndexCount"))[1, 1].Text = "";
				List<string> boxes = ClosingBoxes(delegate
				{
					Handler(frm, "gcStartIndex_CurrentCellDeactivated", new GridCurrentCellDeactivatedEventArgs());
					Handler(frm, "gcIndexCount_CurrentCellDeactivated", new GridCurrentCellDeactivatedEventArgs());
				});
				Assert.Empty(boxes);
				Assert.Equal("", ((GridControlBase)Field(frm, "gcStartIndex"))[1, 1].Text);
			}
		}

		[Fact]
		public void SavedArrayLoadsBackAsTextAndOnlyIntoItsOwnFeature()
		{
			JTagOperation.EnterHDTDebugModeAll();
			DCacheTagAController ctrl = new DCacheTagAController();
			using (FrmCacheSubFields frm = TagAForm(ctrl, "7"))
			{
				Read(frm, 0, 0);
				Set(Line(ctrl, 0, 0, 0), ctrl.Fields, "Tag", 0x0C0FFEE);
				MemoryStream file = new MemoryStream();
				new BinaryFormatter().Serialize(file, frm.FormData);	// Save As .ca

				Set(Line(ctrl, 0, 0, 0), ctrl.Fields, "Tag", 0);
				file.Position = 0;
				frm.FormData = (FormDataObject)new BinaryFormatter().Deserialize(file);	// Load .ca
				Assert.Equal("C0FFEE", Get(Line(ctrl, 0, 0, 0), ctrl.Fields, "Tag"));

				MemoryStream text = new MemoryStream();
				StreamWriter writer = new StreamWriter(text);
				frm.SaveToText(writer);	// Save As .txt
				writer.Flush();
				Assert.Contains("C0FFEE", System.Text.Encoding.ASCII.GetString(text.ToArray()));

				DCacheTagBController other = new DCacheTagBController();
				using (FrmCacheSubFields tagB = new FrmCacheSubFields("DCache Tag B Array", other))
				{
					file.Position = 0;
					List<string> boxes = ClosingBoxes(delegate { tagB.FormData = (FormDataObject)new BinaryFormatter().Deserialize(file); });
					Assert.Contains(boxes, b => b.Contains("You cannot open DCache Tag A Array data from this feature."));
					Assert.Empty(other.Data(0, 0));
				}
			}
		}

		/// <summary>Runs action with core 0.0's CR0 changed by change, then writes the old CR0 back.</summary>
		internal static void WithCR0(Func<ulong, ulong> change, Action action)
		{
			Core core = Platform.Current[0, 0];
			Register cr0 = core.RegisterArray.RegByID("20000000000");
			cr0.ReadTarget();
			ulong saved = cr0.Value;
			cr0.Value = change(saved);
			cr0.WriteTarget();
			core.UpdateOperatingMode = true;
			try { action(); }
			finally
			{
				cr0.Value = saved;
				cr0.WriteTarget();
				core.UpdateOperatingMode = true;
			}
		}

		/// <summary>Runs action with core 0.0 in real mode (CR0.PE off), as after HDT Reset.</summary>
		static void InRealMode(Action action)
		{
			WithCR0(cr0 => cr0 & ~1ul, action);
		}

		[Fact]
		public void TranslatedAddressShowsTheLinesOfItsIndexAndSavesAsClt()
		{
			JTagOperation.EnterHDTDebugModeAll();
			DCacheTagAController tagA = new DCacheTagAController();
			tagA.ReadCache(0, 0, new ArrayList { 1 }, 0x41, 1);
			Set(Line(tagA, 0, 0, 0), tagA.Fields, "Tag", 0x0000201);
			tagA.WriteChanges(0, 0);

			DCLTController ctrl = new DCLTController();
			using (FrmCacheLineTrans frm = new FrmCacheLineTrans("DCache Line Translator", ctrl))
			{
				MemoryAddressInput input = (MemoryAddressInput)Field(frm, "memoryAddressInput");
				input.AddrType = ADDRESS_TYPE.LINEAR;	// a linear address has no segment, also in real mode
				input.SegOffsetValue = Address;
				InRealMode(() => Handler(frm, "nodeCoreController_ReadClick", At(0, 0)));
				Assert.Equal("0000000000201040 (Linear) = 0000000000201040 (Physical)", ((Label)Field(frm, "laAddress")).Text);
				Assert.Equal(ctrl.CacheNames.Length, ((Panel)Field(frm, "paCacheArrays")).Controls.Count);
				CacheData way1 = (CacheData)ctrl.Data(0, 0, 0)[1];
				Assert.Equal("201", Get(way1, ctrl.Fields[0], "Tag"));

				MemoryStream file = new MemoryStream();
				new BinaryFormatter().Serialize(file, frm.FormData);	// Save As .clt
				ctrl.Data(0, 0, 0).Clear();
				file.Position = 0;
				frm.FormData = (FormDataObject)new BinaryFormatter().Deserialize(file);	// Load .clt
				Assert.Equal(2, ctrl.Data(0, 0, 0).Count);

				// a cache array's data is not a translator's: the form ignores it
				frm.FormData = new FrmCacheSubFields("DCache Tag A Array", tagA).FormData;
				Assert.Equal(2, ctrl.Data(0, 0, 0).Count);
			}
		}

		/// <summary>Records the features the all-translator asks the program to open.</summary>
		class Application_ : IHDTApplication
		{
			public readonly List<KeyValuePair<string, ArrayList>> Opened = new List<KeyValuePair<string, ArrayList>>();
			public Form CreateFeature(string featureName, bool show, ArrayList objects) { Opened.Add(new KeyValuePair<string, ArrayList>(featureName, objects)); return null; }
			public Form CreateFeature(string featureName, bool show) { return CreateFeature(featureName, show, null); }
			public ArrayList GetFeatures() { return new ArrayList(); }
			public bool PollDBReadyButtonChecked { get; set; }
		}

		[Fact]
		public void AllTranslatorOpensTheTickedTranslatorsPrefilled()
		{
			JTagOperation.EnterHDTDebugModeAll();
			Assert.NotEmpty(LANLETRA.HDT.HDTApplication.HDTFeatures.featureList);	// the program's feature list names the translators
			IHDTApplication program = HDTGlobals.HDTApplication;
			Application_ app = new Application_();
			HDTGlobals.HDTApplication = app;
			try
			{
				using (FrmCLTAll frm = new FrmCLTAll("All Cache Line Translator", new CacheLineTransController()))
				{
					MemoryAddressInput input = (MemoryAddressInput)Field(frm, "memoryAddressInput");
					input.AddrType = ADDRESS_TYPE.LINEAR;
					input.SegOffsetValue = Address;
					Handler(frm, "buTranslate_Click", EventArgs.Empty);
					Assert.Empty(app.Opened);	// nothing ticked, nothing opened

					((CheckBox)Field(frm, "cbDCache")).Checked = true;
					((CheckBox)Field(frm, "cbL2Cache")).Checked = true;
					InRealMode(() => Handler(frm, "buTranslate_Click", EventArgs.Empty));
					Assert.StartsWith("0000000000201040 (Linear)", ((Label)Field(frm, "laAddress")).Text);
					Assert.Equal(new[] { "DCache Line Translator", "L2Cache Line Translator" }, app.Opened.Select(o => o.Key));

					DCLTController ctrl = new DCLTController();
					using (FrmCacheLineTrans dclt = new FrmCacheLineTrans(app.Opened[0].Key, ctrl))
					{
						dclt.InitializeForm(app.Opened[0].Value);
						Assert.StartsWith("0000000000201040 (Linear)", ((Label)Field(dclt, "laAddress")).Text);
						Assert.Equal(2, ctrl.Data(0, 0, 0).Count);
					}
				}
			}
			finally
			{
				HDTGlobals.HDTApplication = program;
			}
		}
	}
}
