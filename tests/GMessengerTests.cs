/*
 * Drives GMessenger's windows from xUnit facts by reaching their private fields through reflection
 * and clicking their buttons and menu items in code. RunWithDialogs handles modal dialogs. A
 * WinForms timer on the test thread watches the top visible form. Each time that form's type name
 * matches the next queued step, the timer posts the step to it, so a whole chain of dialogs is
 * scripted before the call that opens the first one. Setting files a job writes are saved
 * beforehand and put back afterwards, and SlideOut fakes a mouse move over a docked strip's tab to
 * open its panel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GMessageLib;
using Xunit;

namespace GMessenger.Tests
{
	/// <summary>
	/// GMessenger's main window as Module1.main builds it, and the dialogs its panels and menus open.
	/// </summary>
	public class GMessengerTests
	{
		/// <summary>
		/// GetField is asked only for non-public instance fields of the runtime type. A misspelled
		/// name makes it return null, and GetValue then throws a NullReferenceException.
		/// </summary>
		static object Field(object p_hObject, string p_sName)
		{
			return p_hObject.GetType().GetField(p_sName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(p_hObject);
		}

		static void Click(object p_hForm, string p_sButton)
		{
			object hButton = Field(p_hForm, p_sButton);
			// Menu and toolbar entries are ToolStripItems and dialog buttons are Buttons. A field
			// of any other type fails the cast with InvalidCastException.
			if (hButton is ToolStripItem) ((ToolStripItem)hButton).PerformClick(); else ((Button)hButton).PerformClick();
		}

		/// <summary>
		/// Touches tab p_nTab of the strip on the p_nDock side of the shown window, which slides its panel out.
		/// </summary>
		static void SlideOut(GForm p_hForm, DockStyle p_nDock, int p_nTab)
		{
			// Showing and then refreshing makes the strip paint, so its tab rectangles are laid
			// out before m_hArrayTabRect is read.
			p_hForm.Show();
			// Single throws unless exactly one GAutoPanel among the tab control's siblings is
			// docked on that side.
			GAutoPanel hStrip = p_hForm.TabCtrl.Parent.Controls.OfType<GAutoPanel>().Single(c => c.Dock == p_nDock);
			hStrip.Refresh();
			// The move is reported two pixels inside the tab's top-left corner. A tab at (0, 40)
			// gets a move at (2, 42).
			System.Drawing.Rectangle hTab = (System.Drawing.Rectangle)((System.Collections.ArrayList)Field(hStrip, "m_hArrayTabRect"))[p_nTab];
			// OnMouseMove is protected, so it is invoked through reflection. No real pointer or
			// button press takes part.
			typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(hStrip, new object[] { new MouseEventArgs(MouseButtons.None, 0, hTab.X + 2, hTab.Y + 2, 0) });
		}

		/// <summary>
		/// The key is compared with Type.Name, which has no namespace, so only the bare class name
		/// is given.
		/// </summary>
		static KeyValuePair<string, Action<Form>> On(string p_sFormType, Action<Form> p_hAction)
		{
			return new KeyValuePair<string, Action<Form>>(p_sFormType, p_hAction);
		}

		/// <summary>
		/// Runs p_hAction; each time the top visible form is of the next step's type, that step
		/// runs on it (modal dialogs included). After 20 s the top form is closed so nothing hangs.
		/// The setting file the job writes, if any, is put back afterwards.
		/// </summary>
		static void RunWithDialogs(string p_sSettingFile, Action p_hAction, params KeyValuePair<string, Action<Form>>[] p_hSteps)
		{
			// The same path GConfig writes, so it is the same file with or without MONO_IOMAP.
			string sPath = Path.GetDirectoryName(typeof(GConfig).Assembly.Location) + "\\Data\\" + Environment.UserName + "\\Setting\\" + (p_sSettingFile ?? "-");
			// Holds the old bytes to write back, or null when the file was absent, in which case
			// it is deleted afterwards. With no setting file named, the path ends in "-", so only
			// that file is touched.
			byte[] hOld = File.Exists(sPath) ? File.ReadAllBytes(sPath) : null;
			// Steps are used strictly in order. A form whose type differs from the head step's is
			// left alone, so a list that leaves out a dialog keeps that dialog waiting until the
			// deadline.
			Queue<KeyValuePair<string, Action<Form>>> hSteps = new Queue<KeyValuePair<string, Action<Form>>>(p_hSteps);
			// This is one deadline for the whole job. Once it has passed, every tick closes the
			// current top form, unwinding nested modal loops one per tick until p_hAction returns.
			DateTime dtEnd = DateTime.Now.AddSeconds(20);
			// A Windows Forms timer ticks through this thread's message loop, and modal ShowDialog
			// loops keep pumping it. Steps therefore run while p_hAction is blocked inside a
			// dialog.
			using (System.Windows.Forms.Timer hTimer = new System.Windows.Forms.Timer())
			{
				hTimer.Interval = 50;
				hTimer.Tick += delegate
				{
					// The last visible form in Application.OpenForms order counts as the top one.
					Form hTop = null;
					// Characters shown by other tests' threads stay open: only this thread's dialogs count.
					foreach (Form f in Application.OpenForms)
						if (f.Visible && !f.InvokeRequired) hTop = f;
					// Nothing of this thread is shown, for instance between one dialog closing and
					// the next opening.
					if (hTop == null)
						return;
					if (DateTime.Now > dtEnd)
						hTop.Close();
					// A step may open a nested dialog, whose loop only ticks the timer again once
					// this tick has returned: so the step is posted, not run here.
					else if (hSteps.Count > 0 && hTop.GetType().Name == hSteps.Peek().Key)
						hTop.BeginInvoke(hSteps.Dequeue().Value, hTop);
				};
				hTimer.Start();
				try
				{
					// This usually opens the first dialog and returns only once every nested modal
					// loop has ended.
					p_hAction();
				}
				finally
				{
					hTimer.Stop();
					// This runs even when the action throws, so a failing test still leaves the
					// setting file as it found it.
					if (hOld != null) File.WriteAllBytes(sPath, hOld); else File.Delete(sPath);
				}
			}
			// The assertion fails when a step's form never came up, including when the deadline
			// closed a dialog before its step matched.
			Assert.Empty(hSteps);
		}

		[Fact]
		public void MainWindowBuildsWithItsFourPanelsAndATab()
		{
			using (GForm hForm = new GForm())
			{
				Assert.True(hForm.IsInitializeSuccess);
				Assert.Single(hForm.TabCtrl.TabPages);
				// The panel's grandparent is the sliding host window, which starts hidden.
				Control hAddressPanel = (Control)Field(hForm, "m_hAddressPanel");
				foreach (string sPanel in new string[] { "m_hAddressPanel", "m_hHistoryPanel", "m_hCharaPanel", "m_hAAPanel" })
					Assert.Same(hForm, ((Control)Field(hForm, sPanel)).FindForm());

				// Touching the address tab on the left strip slides its window out.
				Assert.False(hAddressPanel.Parent.Parent.Visible);
				SlideOut(hForm, DockStyle.Left, 0);
				Assert.True(hAddressPanel.Visible && hAddressPanel.Parent.Parent.Visible);
			}
		}

		[Fact]
		public void AddressAddedInTheBookIsListedAndSelectingItFillsTheHeader()
		{
			// The suffix is the tick count modulo 1000, a value from 0 to 999, which makes a clash
			// with an existing name unlikely. Ticks ending in ...123 give the name the suffix 123.
			string sName = "テスト宛先" + DateTime.Now.Ticks % 1000;
			using (GForm hForm = new GForm())
			{
				object hPanel = Field(hForm, "m_hAddressPanel");
				ListBox hList = (ListBox)Field(hPanel, "m_hListAddress");
				// The panel is slid out, so the list draws while the book's addition refills it.
				SlideOut(hForm, DockStyle.Left, 0);
				// Exceptions thrown while painting go to Application.ThreadException instead of
				// the test. They are captured here and asserted on after the refresh.
				Exception hDrawError = null;
				ThreadExceptionEventHandler hCatch = (s, e) => hDrawError = e.Exception;
				Application.ThreadException += hCatch;
				// The book opens from the panel, Add opens the edit dialog, and OK returns to the
				// book. The book then matches the third step, which selects only the new row and
				// adds it to the panel.
				RunWithDialogs("address.xml",
					delegate { Click(hPanel, "m_hToolStripEdit"); },
					On("GAddressBook", f => Click(f, "m_hToolStripBtnAdd")),
					On("GAddressEdit", f =>
					{
						((TextBox)Field(f, "m_hTextName")).Text = sName;
						((TextBox)Field(f, "m_hTextPrimaryIP")).Text = "127.0.0.1";
						Click(f, "m_hBtnOK");
					}),
					On("GAddressBook", f =>
					{
						ListView hBook = (ListView)Field(f, "m_hAddressList");
						foreach (ListViewItem hItem in hBook.Items)
							hItem.Selected = hItem.Text == sName;
						Click(f, "m_hToolStripBtnPanelAdd");
						f.Close();
					}));

				// Forces a repaint of the refilled list while the handler is still attached.
				hList.Refresh();
				Application.ThreadException -= hCatch;
				Assert.Null(hDrawError);
				// FindStringExact returns -1 when no row has exactly this text.
				int nIndex = hList.FindStringExact(sName);
				Assert.True(nIndex >= 0);
				hList.SetSelected(nIndex, true);
				// After the selection, the first tab's header must carry the name on its second
				// line.
				string sHeader = ((GMsgEditHome)hForm.TabCtrl.TabPages[0].Ctrl).HeaderText;
				Assert.Contains(sName, sHeader.Split('\n')[1]);
			}
		}

		[Fact]
		public void AddressBookWhoseFileCannotBeReadStillTakesANewEntry()
		{
			GAddressCollection hBack = null;
			RunWithDialogs("address.xml",
				delegate
				{
					// "<broken" is not well-formed XML, so the book meets a read failure when it
					// loads.
					File.WriteAllText(Path.Combine(TestSupport.DataDir(), "Setting", "address.xml"), "<broken");
					using (GAddressBook hBook = new GAddressBook())
						hBook.ShowDialog();
					// Reads back what OK saved. The unreadable content must have been replaced,
					// leaving the new entry first.
					GConfig.GetAddressList(ref hBack);
				},
				On("GAddressBook", f => Click(f, "m_hToolStripBtnAdd")),
				On("GAddressEdit", f =>
				{
					((TextBox)Field(f, "m_hTextName")).Text = "新しい人";
					((TextBox)Field(f, "m_hTextPrimaryIP")).Text = "127.0.0.1";
					Click(f, "m_hBtnOK");
				}),
				On("GAddressBook", f => f.Close()));
			Assert.Equal("新しい人", hBack[0].Name);
		}

		[Fact]
		public void RouteMenuIsForTheRowUnderTheRightClickOnly()
		{
			RunWithDialogs("address.xml", delegate
			{
				GAddressCollection hAddresses = new GAddressCollection();
				// IsExistPanel puts the address in the panel's list, so it becomes row 0.
				hAddresses.AddAddress(new GAddress { Name = "右", IPPrimary = "127.0.0.1", PortPrimary = 34344, IsExistPanel = true });
				Assert.True(GConfig.SetAddressList(ref hAddresses));
				using (GForm hForm = new GForm())
				{
					object hPanel = Field(hForm, "m_hAddressPanel");
					ListBox hList = (ListBox)Field(hPanel, "m_hListAddress");
					SlideOut(hForm, DockStyle.Left, 0);
					System.Drawing.Rectangle hRow = hList.GetItemRectangle(0);
					// The handlers are private and are called by name. A wrong name makes
					// GetMethod return null and the Invoke throw.
					Action<string, object[]> Call = (sMethod, aArgs) => hPanel.GetType().GetMethod(sMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(hPanel, aArgs);
					ToolStripMenuItem hPrimary = (ToolStripMenuItem)Field(hPanel, "m_hPrimaryToolStripMenuItem");

					// Two pixels below row 0's top edge is still inside that row.
					Call("OnListMouseDown", new object[] { hList, new MouseEventArgs(MouseButtons.Right, 1, hRow.X, hRow.Y + 2, 0) });
					// Menu entries are enabled when the menu opens, from the row the preceding
					// mouse-down recorded.
					Call("OnContextMenuOpening", new object[] { null, new System.ComponentModel.CancelEventArgs() });
					Assert.True(hPrimary.Enabled);

					// Then a right-click below the last row: no row, no route to change.
					Call("OnListMouseDown", new object[] { hList, new MouseEventArgs(MouseButtons.Right, 1, hRow.X, hList.ClientSize.Height - 2, 0) });
					Call("OnContextMenuOpening", new object[] { null, new System.ComponentModel.CancelEventArgs() });
					Assert.False(hPrimary.Enabled);
				}
			});
		}

		[Fact]
		public void AddressEditRefusesAnEmptyOrTakenName()
		{
			GAddressCollection hAddresses = new GAddressCollection();
			GAddress hTaken = new GAddress();
			hTaken.Name = "Taro";
			hAddresses.AddAddress(hTaken);
			using (GAddressEdit hEdit = new GAddressEdit(hAddresses))
			{
				hEdit.Show();
				((TextBox)Field(hEdit, "m_hTextPrimaryIP")).Text = "127.0.0.1";
				// A single space checks that a name made only of whitespace counts as empty.
				foreach (string sName in new string[] { " ", "Taro" })
				{
					((TextBox)Field(hEdit, "m_hTextName")).Text = sName;
					// Each refusal shows a message box. Closing it in the step lets Click return.
					RunWithDialogs(null, delegate { Click(hEdit, "m_hBtnOK"); }, On("MessageBoxForm", f => f.Close()));
					// The dialog must not have accepted either name.
					Assert.NotEqual(DialogResult.OK, hEdit.DialogResult);
				}
				((TextBox)Field(hEdit, "m_hTextName")).Text = "Hanako";
				// The secondary route is unused, so its port box may be left empty.
				((TextBox)Field(hEdit, "m_hTextSecondaryPort")).Text = "";
				// The route is ignored when unused, so an empty secondary port box is stored as 0.
				Click(hEdit, "m_hBtnOK");
				Assert.Equal(DialogResult.OK, hEdit.DialogResult);
				GAddress hAddress = new GAddress();
				hEdit.GetAddress(hAddress);
				Assert.Equal(0, hAddress.PortSecondary);
			}
		}

		[Fact]
		public void AsciiArtEditStaysOpenWhenItsCloseIsCancelled()
		{
			using (GAsciiArtEdit hEdit = new GAsciiArtEdit(0, null, null))
			{
				// After text is typed, Cancel asks for confirmation. Answering Cancel there must
				// leave the editor open, and the third step proves this by finding the editor
				// again and closing it.
				RunWithDialogs(null, delegate { hEdit.ShowDialog(); },
					On("GAsciiArtEdit", f => { ((TextBox)Field(f, "m_hAAText")).Text = "(^_^)"; Click(f, "m_hBtnCancel"); }),
					On("MessageBoxForm", f => f.DialogResult = DialogResult.Cancel),
					On("GAsciiArtEdit", f => f.Close()));
			}
		}

		[Fact]
		public void ProfileEditsReachPrivateProfileXml()
		{
			using (GForm hForm = new GForm())
			{
				GPrivateProfile hSaved = null;
				RunWithDialogs("privateprofile.xml",
					delegate
					{
						// The profile dialog blocks until the step presses OK. Only then is the
						// saved profile read back.
						Click(hForm, "m_hToolStripMenuItemProfile");
						GConfig.GetPrivateProfile(ref hSaved);
					},
					On("GProfile", f =>
					{
						((TextBox)Field(f, "m_hTextName")).Text = "花子";
						((TextBox)Field(f, "m_hTextMailAddress")).Text = "hanako@localhost";
						((CheckBox)Field(f, "m_hChkUseSmtp")).Checked = true;
						((TextBox)Field(f, "m_hTextSmtpServer")).Text = "localhost";
						((TextBox)Field(f, "m_hTextSmtpPort")).Text = "2525";
						((CheckBox)Field(f, "m_hChkSmtpAuth")).Checked = true;
						((TextBox)Field(f, "m_hTextSmtpUser")).Text = "hanako";
						((TextBox)Field(f, "m_hTextSmtpPassword")).Text = "pass";
						Click(f, "m_hBtnOK");
					}));

				Assert.Equal("花子", hSaved.Name);
				Assert.Equal("hanako@localhost", hSaved.EmailAddress);
				// The SSL box is left untouched, so it must be saved unchecked.
				Assert.True(hSaved.UseSmtp && hSaved.IsSmtpAuth && !hSaved.IsSmtpOverSSL);
				Assert.Equal("localhost", hSaved.SmtpServer);
				Assert.Equal(2525, hSaved.SmtpPortNumber);
				Assert.Equal("hanako", hSaved.SmtpUser);
				Assert.Equal("pass", hSaved.SmtpPassword);
				// The profile's name must reach the start of the open tab's header without a
				// restart.
				Assert.StartsWith("花子", ((GMsgEditHome)hForm.TabCtrl.TabPages[0].Ctrl).HeaderText);
			}
		}

		[Fact]
		public void MaintenancePasswordDialogRefusesAMismatchAndStoresTheNewOne()
		{
			GSecretPassword hOld = null, hSaved = null;
			// The current password is read first so the old-password box can be filled. With none
			// stored, the box is left empty.
			GConfig.GetSecretPassword(ref hOld);
			using (GForm hForm = new GForm())
			{
				// Fills the old and new password boxes, then the confirmation with sConfirm, and
				// presses OK.
				Action<Form, string> Fill = (f, sConfirm) =>
				{
					((TextBox)Field(f, "m_hTextOldPass")).Text = hOld != null ? hOld.SecretPassword : "";
					((TextBox)Field(f, "m_hTextNewPass")).Text = "あたらしい";
					((TextBox)Field(f, "m_hTextConfirmPass")).Text = sConfirm;
					Click(f, "m_hBtnOK");
				};
				// A mismatched confirmation brings a message box. After it is closed, the dialog
				// must still be open for a second, matching try.
				RunWithDialogs("secretpassword.xml",
					delegate
					{
						Click(hForm, "m_hToolStripMenuItemPass");
						GConfig.GetSecretPassword(ref hSaved);
					},
					On("GChangeSecretPassDlg", f => Fill(f, "ちがう")),
					On("MessageBoxForm", f => f.Close()),
					On("GChangeSecretPassDlg", f => Fill(f, "あたらしい")));
			}
			Assert.Equal("あたらしい", hSaved.SecretPassword);
		}

		[Fact]
		public void CharacterListEditRemovesReordersAndImportsIntoCharaGdx()
		{
			string sDir = Path.Combine(Path.GetDirectoryName(typeof(GConfig).Assembly.Location), "plugin", "chara");
			// chara.gdx is written by the edit, so its bytes are put back in finally.
			byte[] hOld = File.ReadAllBytes(Path.Combine(sDir, "chara.gdx"));
			// Reads the index afresh on each call, so it reflects what was saved to chara.gdx.
			Func<string[]> Names = () => GPluginManager.GetCharaIndex().Select(x => x.m_sName).ToArray();
			string[] asFirst = Names();
			try
			{
				using (GForm hForm = new GForm())
				{
					// Clearing first leaves exactly one selected row even if the list allows
					// several.
					Action<Form, int, string> Select = (f, nIndex, sButton) =>
					{
						ListBox hList = (ListBox)Field(f, "m_hCharaList");
						hList.ClearSelected();
						hList.SelectedIndex = nIndex;
						Click(f, sButton);
					};
					// Down on row 0 swaps the first two entries. Remove on row 0 then drops the
					// former second entry after the confirmation, and Import brings that entry's
					// file back.
					RunWithDialogs(null,
						delegate { Click(Field(hForm, "m_hCharaPanel"), "m_hToolBtnEdit"); },
						On("GCharaEdit", f => { Select(f, 0, "m_hToolBtnDown"); Select(f, 0, "m_hToolBtnRemove"); }),
						On("MessageBoxForm", f => f.DialogResult = DialogResult.OK),
						On("GCharaEdit", f => Click(f, "m_hBtnImport")),
						// Mono's open dialog: the removed plug-in's file, picked in the plug-in folder
						On("DialogForm", f =>
						{
							// The open dialog's form keeps its FileDialog in a private owner
							// field. The file name box and the Open button are private FileDialog
							// fields, set and clicked directly.
							object hDialog = f.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
							((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hDialog)).Text = Path.Combine(sDir, asFirst[1]);
							((Button)typeof(FileDialog).GetField("openSaveButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hDialog)).PerformClick();
						}),
						On("GCharaEdit", f => f.Close()));
				}
				// With entries A, B and C: Down gives B, A, C; Remove gives A, C; Import gives A,
				// C, B. That is asFirst[0], then Skip(2), then asFirst[1].
				Assert.Equal(asFirst.Skip(2).Prepend(asFirst[0]).Append(asFirst[1]), Names());
			}
			finally
			{
				File.WriteAllBytes(Path.Combine(sDir, "chara.gdx"), hOld);
			}
		}

		[Fact]
		public void HistoryPanelListsTheSavedMessagesAndReplaysOneWithItsCharacter()
		{
			string sBody = "履歴から " + Guid.NewGuid().ToString("N");
			GCharaManagerTests.SavedMessage(0, "送信者(127.0.0.1)", sBody);
			using (GForm hForm = new GForm())
			{
				object hPanel = Field(hForm, "m_hHistoryPanel");
				ListBox hList = (ListBox)Field(hPanel, "m_hListHistory");
				// The panel must list one row per entry of the history index.
				Assert.Equal(GSendRecvManager.LoadHistoryIndex().Length, hList.Items.Count);
				Assert.EndsWith("│127.0.0.1", (string)hList.Items[0]);

				hList.SelectedIndex = 0;
				Click(hPanel, "m_hToolStripMenuItemRef");
				// GetBody runs through Invoke because each balloon belongs to its own show's
				// thread. The wait allows up to 30 seconds.
				Assert.True(SpinWait.SpinUntil(() => TestSupport.Shown<GBalloon>().Any(b => ((string)b.Invoke(new Func<string>(b.MsgEditHome.GetBody))).Contains(sBody)), 30000),
					"the character never told the message");
				// Ends the one show this replay started so it cannot disturb the windows of later
				// tests.
				TestSupport.EndShows(1);
			}
		}

		[Fact]
		public void AsciiArtPanelShowsTheListOfTheCurrentTabsKind()
		{
			using (GForm hForm = new GForm())
			{
				Control hPanel = (Control)Field(hForm, "m_hAAPanel");
				// the AA tab, the second on the right
				SlideOut(hForm, DockStyle.Right, 1);
				Assert.True(((Control)Field(hPanel, "m_hAAList")).Visible && !((Control)Field(hPanel, "m_hAAHtmlList")).Visible);
				Assert.Equal(0, (int)Field(hPanel, "m_nType"));

				// Opening a new HTML tab must switch the panel from its plain list to its HTML
				// list.
				Click(hForm, "m_hNewHtmlToolStripMenuItem");
				Assert.True(((Control)Field(hPanel, "m_hAAHtmlList")).Visible && !((Control)Field(hPanel, "m_hAAList")).Visible);
				Assert.Equal(2, (int)Field(hPanel, "m_nType"));
			}
		}
	}
}
