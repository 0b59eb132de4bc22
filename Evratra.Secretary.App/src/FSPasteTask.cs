/*
 * Pastes selected files and folders into a destination folder, either copying them or, when cut is
 * set, copying them and then deleting the sources. RunQueuedActions first counts every file under
 * each selected item for progress. It then checks each item, rebuilds its folder tree at the
 * destination and copies its files, asking the user through the application dispatcher about
 * system items and name clashes. Created paths are gathered in iocpaths and handed to an action on
 * the global browse undo stack, unless an overwrite was accepted, in which case undo and redo
 * history is cleared.
 */
using System.Windows.Forms;
using Evratra.Secretary.UTMod;
using Evratra.Secretary.Common;
using System.Collections.Generic;
using Evratra.Secretary.BlackBox;
using System;
using System.Windows;

namespace Evratra.Secretary.App
{
	//Cut or copy files & folders in browse mode
	internal class FSPasteTask : Task
	{
		//Win32 MB_TASKMODAL
		private const System.Windows.Forms.MessageBoxOptions TaskModal = (System.Windows.Forms.MessageBoxOptions)0x2000;
		
		/// <summary>
		/// Selected items; most checks use a copy trimmed of trailing backslashes.
		/// </summary>
		private string[] paths;
		private string destfolder;
		/// <summary>
		/// True for a move: files are copied first, and the selected items are deleted only after
		/// every item is pasted.
		/// </summary>
		private bool cut;
		/// <summary>
		/// Used only to build the undo action of a move.
		/// </summary>
		private string sourcefolder;
		/// <summary>
		/// When false no undo entry is pushed, though a copy with an accepted overwrite still
		/// clears the history.
		/// </summary>
		private bool toUndo;
		
		public FSPasteTask(string[] paths, string destfolder, bool cut, string sourcefolder, bool toUndo)
		{
			Name = "Paste items";
			
			this.paths = paths;
			this.destfolder = destfolder;
			this.cut = cut;
			this.sourcefolder = sourcefolder;
			this.toUndo = toUndo;
		}
		
		public override void RunImmediateActions()
		{
			
		}
		
		public override void RunQueuedActions() 
		{	
			try
			{													
				// Progress is files handled over all files; with 3 of 8 done, 100 * 3 / 8 gives 37
				// by integer division.
				int totalCount = 0;
				int count = 0;
				
				//Save all subpath paths in the selected items for the Undo Paste operation
				List<string> iocpaths = new List<string>();
				
				//Selected items holding a file the user chose not to replace are not deleted after a move
				List<string> keptPaths = new List<string>();
				
				//Save all subpaths in the selected items for the progress bar
				Dictionary<string, List<string>> selectedPaths = new Dictionary<string, List<string>>();
				
				// Set when the user accepts any folder or file replacement; at the end it decides
				// whether undo is recorded or the history cleared.
				bool isFolderOverwPrompted = false;
				
				//get count of all children
				foreach (string p in paths)
				{
					List<string> subpaths = new List<string>();
					// Trimming makes "C:\A\" and "C:\A" match in the checks and path arithmetic
					// below.
					string cleanPath = p.TrimEnd(new char[]{'\\'});
					DataShellUtils.GetAllFiles(subpaths, cleanPath);
					totalCount += subpaths.Count;
					
					// A path listed twice keeps its first file list, yet its files are counted
					// into totalCount twice.
					if (!selectedPaths.ContainsKey(p))
						selectedPaths.Add(p, subpaths);
				}
				
				foreach (string p in paths)
				{		
					// On cancel this loop stops; the cut branch below then deletes nothing, but
					// undo is still recorded for the paths collected by then.
					if (CancelPending)
						break;
						
					SubPath dp = null;
					SubPath sp = null;
					
					string cleanPath = p.TrimEnd(new char[]{'\\'});
				
					// Items that no longer exist are skipped without a message.
					if ((System.IO.Directory.Exists(p) || System.IO.File.Exists(p)))
					{
						//Promote a folder into one of its subfolders?
						if (cut && destfolder.StartsWith(cleanPath + "\\") || destfolder.Equals(cleanPath))
						{
							App.Current.Dispatcher.Invoke((Action)delegate()
							{
								System.Windows.Forms.MessageBox.Show("Cannot Move: The destination folder " + destfolder + 
								                                     " is a subfolder of the source folder " + cleanPath, 
								                                     "Error moving file or folder", 
								                                     System.Windows.Forms.MessageBoxButtons.OK, 
								                                     System.Windows.Forms.MessageBoxIcon.Error);
							});
								
							// return leaves the whole run: items already pasted stay, no source is
							// deleted and no undo entry is pushed.
							return;
						}
						
						//Cut or copy a drive
						if (DataShellUtils.IsDrive(cleanPath))
						{
							App.Current.Dispatcher.Invoke((Action)delegate()
							{
								System.Windows.Forms.MessageBox.Show("Cannot cut or copy drive " + cleanPath,
					                                     "Error",
					                                     System.Windows.Forms.MessageBoxButtons.OK,
					                                     System.Windows.Forms.MessageBoxIcon.Error);
							});							
							return;
						}

						//Cut a system folder or file	
						if (cut)
						{
							if (DataShellUtils.IsSystemFolder(cleanPath) || DataShellUtils.IsSystemFile(cleanPath))
						    {
								string msgtext = "";
								if (System.IO.File.Exists(cleanPath)) 
									msgtext = cleanPath + " is a system file. Continue moving?";
							    if (System.IO.Directory.Exists(cleanPath)) 
							    	msgtext = cleanPath + " is a system folder. Continue moving?";
							    	
							    DialogResult res = DialogResult.Cancel;
							    // Dispatcher.Invoke blocks until the dialog closes, so res holds
							    // the answer when read; Yes continues, No ends the run.
							    System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate() {
							    	res = System.Windows.Forms.MessageBox.Show(msgtext, "Moving...", 
							                      System.Windows.Forms.MessageBoxButtons.YesNo,
							                      System.Windows.Forms.MessageBoxIcon.Question);
							    });
				                if (res == DialogResult.No) {
				                  return;
				                }
						    }
						}
						
						//Paste folder or file
						string parentpath = "";
						if (System.IO.File.Exists(cleanPath))
						   	parentpath = new System.IO.FileInfo(cleanPath).Directory.FullName;
						if (System.IO.Directory.Exists(cleanPath))
						    parentpath = new System.IO.DirectoryInfo(cleanPath).Parent.FullName;
						
						if (parentpath != "")
						{	
							//PASTE A FOLDER WITH ALL ITS SUBFOLDERS AND FILES
							List<string> allsubfolders = new List<string>();
							DataShellUtils.GetAllFolders(allsubfolders, cleanPath);
						    dp = new SubPath(parentpath, allsubfolders);
						   
						    sp = new SubPath(parentpath, selectedPaths[p]);
						   
						    // A "Copy of" prefix chosen for a clashing folder stays here for the
						    // rest of this item, so its subfolders and files land under the
						    // renamed copy.
						    string addprepend = "";					    								
						    //Create all destination folders
						   	bool foldercopyreplaceno = false;
						    // The relative part follows the parent path: with parent C:\A,
						    // subfolder C:\A\B\C maps to destfolder\B\C, or to destfolder\Copy of
						    // B\C once a prefix is set.
						    int subPathAfterParentPathStartPos = dp.ParentPath.Length;
							foreach (string subpath in dp.Paths)
							{
								if (CancelPending)
									break;
									
								//string concat of destination path = destfolder + "\\" + addprepend + subpath (with parent path replaced)
								string destPath = System.IO.Path.Combine(destfolder.TrimEnd(new char[] {'\\'}) + "\\", addprepend + subpath.Substring(subPathAfterParentPathStartPos).Trim(new char[] {'\\'}));
							    string trimmedDestPath = destPath.Trim(new char[] {'\\'});
							    // True when pasting into the item's own parent folder, compared
							    // case-insensitively.
							    bool destpathsame = trimmedDestPath.Equals(subpath.Trim(new char[] {'\\'}), System.StringComparison.InvariantCultureIgnoreCase);
							    
							    if (cut)
							    {
							    	// Moving a folder onto itself ends the run without a message.
							    	if (destpathsame) 
							    		return;
							    }

								if (!System.IO.Directory.Exists(destPath))
								{
							        System.IO.Directory.CreateDirectory(destPath);
							        // Only copies record created folders; a move's undo uses the
							        // moved top-level items added after deletion.
							        if (!cut)
							        	iocpaths.Add(destPath);

								} 
				                else if (!cut && destpathsame != false) 
				                {

			                     	// Tries "Copy of", then "Copy (2) of", "Copy (3) of" and so on
			                     	// until no such folder exists, e.g. C:\A\B copied into C:\A
			                     	// becomes C:\A\Copy of B.
			                     	int cnt = 1;
									while (true)
									{
										if (cnt == 1){
											addprepend = "Copy of ";
										}
										else{
											addprepend = "Copy (" + cnt + ") of ";
										}
										
										destPath = System.IO.Path.Combine(destfolder.TrimEnd(new char[] {'\\'}) + "\\", addprepend + subpath.Substring(subPathAfterParentPathStartPos).Trim(new char[] {'\\'})); 
										if (!System.IO.Directory.Exists(destPath))
											break;
										cnt++;
				                    }
					                
				                    System.IO.Directory.CreateDirectory(destPath);
				                    iocpaths.Add(destPath);
				                } 
				                else if (!cut && destpathsame == false) 
				                {		         
				                	// Reached on a copy whose target folder already exists
				                	// elsewhere; on a move an existing folder is simply reused.
				                	DialogResult res = DialogResult.Cancel;
				                	
				             		System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate() {
					             		res = System.Windows.Forms.MessageBox.Show(
					                         "This folder already contains existing folders with the same names." + "\n\n" +
					                         "If the files in the existing folders have the same name as files in the" + "\n" + "folders you are moving or copying, they will be replaced. Do you still" + "\n" + "want to move or copy the folders?",
					                         "Confirm Folder Replace", 
					                         MessageBoxButtons.YesNo, 
					                         MessageBoxIcon.Question);             
				             		});
  
					                // No ends the whole run; Yes also counts as an overwrite, so
					                // undo history is later cleared rather than recorded.
					                if (res == DialogResult.Yes) {
					                  	isFolderOverwPrompted = true;
					                    foldercopyreplaceno = true;
					                } else {
					                    return;
					                }
					            }
					            
				                App.DoResponse();
							} //end foreach
							
							//paste files using strings from SubPath.Paths
							string fileprepend = "";
							int filePathAfterParentPathStartPos = sp.ParentPath.Length;
							foreach (string s in sp.Paths) //List<string> srcpaths
							{	
								if (CancelPending)
									break;
									
								ReportProgress(100 * count / totalCount);
								ReportProgressStatus(s);
								
								//string concat of destination path = destfolder + "\\" + addprepend + subpath (with parent path replaced)
								string destPath = System.IO.Path.Combine(destfolder.TrimEnd(new char[] {'\\'}) + "\\", addprepend + s.Substring(filePathAfterParentPathStartPos).Trim(new char[] {'\\'}));
							    string trimmedDestPath = destPath.Trim(new char[] {'\\'});
							    bool destpathsame = trimmedDestPath.Equals(s.Trim(new char[] {'\\'}), System.StringComparison.InvariantCultureIgnoreCase);
							    
								if (cut)
								{
									// A move of a file onto itself reports an error and ends the
									// run.
									if (destpathsame) {
										
										System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate() {
											System.Windows.Forms.MessageBox.Show("Cannot Move: The destination and source files are the  same.", "Error moving file or folder", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
										});
										return;
									}
					            }
			
				                // For a move the file is only copied here; the source item is
				                // deleted once all items are pasted.
				                if (!System.IO.File.Exists(destPath))
				                {
				                    System.IO.File.Copy(s, destPath);
				                    
				                    if (!cut)
							    		iocpaths.Add(destPath);

								} 
				                else if (!cut && destpathsame != false) 
				                {
				                    string name = (new System.IO.FileInfo(s)).Name;

				                    string destDir = destfolder.TrimEnd(new char[] {'\\'}) + "\\";
				                    destDir = System.IO.Path.Combine(destDir, addprepend + s.Substring(filePathAfterParentPathStartPos).Trim(new char[] {'\\'}));
				                    
				                    // Cutting at the last backslash leaves the folder that will
				                    // hold the renamed copy.
				                    destDir = destDir.Substring(0, destDir.LastIndexOf('\\'));
				                    
				                    // Example: copying C:\A\f.txt into C:\A gives C:\A\Copy of
				                    // f.txt, and a second paste gives Copy (2) of f.txt.
				                    int cnt = 1;
									while (true)
									{
										if (cnt == 1){
											fileprepend = "Copy of ";
										}
										else{
											fileprepend = "Copy (" + cnt + ") of ";
										}
										
										destPath = System.IO.Path.Combine(destDir.TrimEnd(new char[] {'\\'}) + "\\", fileprepend + name); 
										
										if (!System.IO.File.Exists(destPath))
											break;
										cnt++;
				                    }

				                    System.IO.File.Copy(s, destPath);
				                    
				                    if (!cut)
							    		iocpaths.Add(destPath);
							    		
			                	} 
				                else if (!foldercopyreplaceno) 
				                {
					                // Reached when the target file exists and either a move
					                // targets another folder or a copy has no merge consent yet.
					                System.IO.FileInfo oldFile = new System.IO.FileInfo(destPath);
					                System.IO.FileInfo newFile = new System.IO.FileInfo(s);
					                DialogResult res = DialogResult.Cancel;
					                
					                System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate() {
					                res = System.Windows.Forms.MessageBox.Show(
					                         "This folder already contains a file named" + " " + oldFile.Name + "\n\n" +
					                         "Would you like to replace the existing file" + "\n" + StringUtils.SizeToString(oldFile.Length)
					                         + " modified:" + " " + oldFile.LastWriteTime.ToShortDateString() +
					                         " " + oldFile.LastWriteTime.ToShortTimeString() +
					                         "\n\n" + "With this one?" + "\n" + StringUtils.SizeToString(newFile.Length) +
					                         " modified:" + " " + newFile.LastWriteTime.ToShortDateString() + " " +
					                         newFile.LastWriteTime.ToShortTimeString() + "\n\n",
					                         "Confirm File Replace", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
					                         MessageBoxDefaultButton.Button1, TaskModal);                                                       
					                });
					                
					                // Yes counts as an overwrite. On a move, No keeps the whole
					                // selected item p from deletion, not only this file.
					                if (res == DialogResult.Yes) {
					                	isFolderOverwPrompted = true;
					                    
					                    System.IO.File.Copy(s, destPath, true);
					                    
					                    if (!cut)
									    	iocpaths.Add(destPath);
					                } else if (cut) {
					                	keptPaths.Add(p);
					                }
					            } else {
						            // Merge was accepted earlier for this item, so the file is
						            // overwritten without asking.
						            System.IO.File.Copy(s, destPath, true);
						            
						            if (!cut)
							    		iocpaths.Add(destPath);
	                            }

	                            // Every file counts, copied, replaced or kept, so progress reaches 100.
	                            count++;
	                        }
	                            
						} //end foreach subpath in sp
					} //if paste folder or file				    
				}

				// Deletion errors are logged and the loop goes on with the next item.
				if (cut) 
		        {
				  	foreach (string p in paths)
			        {		
			        	if (CancelPending)
							break;
							
						if (keptPaths.Contains(p))
							continue;
							
					    try
					    {
					        if (System.IO.File.Exists(p)) {
					          System.IO.File.Delete(p);
					        } else if (System.IO.Directory.Exists(p)) {
					          System.IO.Directory.Delete(p, true);
					        }
					        // Undo of a move pastes back the moved items, each at its new place.
					        iocpaths.Add(System.IO.Path.Combine(destfolder.TrimEnd('\\') + "\\", System.IO.Path.GetFileName(p.TrimEnd('\\'))));
					    } catch (Exception ex) {
				        	LLog.ErrorException(ex.Message, ex);
					    }
				    }
				    
					if (toUndo)
					{
					    // After an accepted overwrite the history is cleared instead of recording
					    // an action.
					    if (!isFolderOverwPrompted) 
					    {
					        BrowseCutPasteAction pasteAction = new BrowseCutPasteAction(paths, iocpaths, destfolder, sourcefolder);
					        GlobalBrowseAction.Instance.PushUndo(pasteAction);
					        GlobalBrowseAction.Instance.ClearRedo();
					    } else {
					        GlobalBrowseAction.Instance.ClearUndo();
					        GlobalBrowseAction.Instance.ClearRedo();
					    }
					}
			    } else if (!isFolderOverwPrompted) {
				    if (toUndo)
				    {
				    	BrowseCopyPasteAction pasteAction = new BrowseCopyPasteAction(paths, iocpaths, destfolder);
				        GlobalBrowseAction.Instance.PushUndo(pasteAction);
				        GlobalBrowseAction.Instance.ClearRedo();
				    }
				} else {
			        GlobalBrowseAction.Instance.ClearUndo();
			        GlobalBrowseAction.Instance.ClearRedo();
				}
			}
			catch (System.IO.IOException exc)
			{
				// Only IOException is caught and shown; anything created before it stays, and no
				// undo entry or source deletion follows.
				System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate() {
					System.Windows.Forms.MessageBox.Show(exc.Message, "Error Pasting Files and Folders", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				});
			}				
		}
		
		/// <summary>
		/// Cancellation is observed through CancelPending inside RunQueuedActions.
		/// </summary>
		public override void RunCancelActions()
		{
		}
		
		public override void RunProgressQueueClearedActions()
		{
			
		}
	}
}
