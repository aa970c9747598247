/*
 * Collects existing folders from a fixed list of locations and removes them in two phases. First
 * every file and subfolder inside each found folder is renamed to a short number. Only when all of
 * those renames succeed are the folders deleted. Each rename is recorded as an Old/New pair in the
 * shared XML document Vars._renamedFilesAndFolders, so a failed rename phase can be undone by
 * moving files back first and then folders in reverse order. RenameDirAndFiles also serves
 * DeleteTemporaryDirectory, which removes the folder CreateTempDirectory stored in
 * Vars._xtractFolder, while CreateDirectory makes a folder and adds an inheritable full-control
 * rule for the built-in Administrators group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace GrapeCity.Installers.VelteNorCleaner.Operations
{
    /// <summary>
    /// Every member is static, and the members share state only through
    /// Vars._renamedFilesAndFolders and Vars._xtractFolder, so calls depend on each other.
    /// RenameDirAndFiles appends to the record document that DeleteC1Folders builds, and
    /// DeleteTemporaryDirectory works on the path that CreateTempDirectory sets.
    /// </summary>
    static class DirectoryOps
    {
        /// <summary>
        /// Gets a list of all the directories and sub-folders that need to be deleted
        /// </summary>
        /// <returns>List of all deletable directories and files</returns>
        private static List<string> GetDeletableDirs()
        {
            // The order of the calls below matters. CheckIfDirExists drops a path whose ancestor
            // is already in this list, but an ancestor added later does not remove a child added
            // earlier, so broader folders must come before their subfolders for the child to be
            // skipped.
            List<string> deltDirs = new List<string>();

            // Each candidate goes through CheckIfDirExists, which ignores null or empty paths and
            // folders that are not on disk, so a helper that returns nothing just leaves the list
            // unchanged.
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"VelteNor"), deltDirs);
            // MyDocuments resolves for the account running the process, so this entry depends on
            // which user runs the cleaner.
            CheckIfDirExists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), @"VelteNor Samples"), deltDirs);
            CheckIfDirExists(MiscOps.GetC1ShortCutMenuPath(), deltDirs);
            CheckIfDirExists(MiscOps.GetCombinedPath(new string[] { MiscOps.GetPgmFiles(), @"Common Files", "VelteNor Icons" }.ToList()), deltDirs);
            CheckIfDirExists(MiscOps.GetCombinedPath(new string[] { MiscOps.GetPgmFiles(), @"Common Files", "VelteNor Shared" }.ToList()), deltDirs);

            // extensions
            CheckIfDirExists(RegistryOps.GetExtensionsPath("10.0"), deltDirs);  // VS2010
            CheckIfDirExists(RegistryOps.GetExtensionsPath("11.0"), deltDirs);  // VS2012
            CheckIfDirExists(RegistryOps.GetExtensionsPath("12.0"), deltDirs);  // VS2013
            CheckIfDirExists(RegistryOps.GetExtensionsPath("14.0"), deltDirs);  // VS2015

            // windows 10 extension SDK
            AddSubDirectories(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs"), "C1.UW*", deltDirs);
            // AddSubDirectories on the line above adds every direct child matching the wildcard.
            // The fixed GUID-named folders that follow do not match it, so each one is checked and
            // listed separately, only if it exists.
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{8d14618b-3063-45e3-aba9-78821b280eab}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{940ca9b1-b5b9-4cb7-a67e-488f460f03f4}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{70c2076d-6d5d-4417-86f2-facdde8f6937}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{c0ac8a78-e394-4962-96b7-4d1734c8a44a}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{784931b6-38cc-4885-8089-f7dcfa47cf76}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{638caa5b-69be-444b-a795-6c3ca4957767}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{3af0aa6b-e34f-436a-93a8-dcebdff4096d}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{8c29bbde-372b-4f01-b167-ccf41528c4e1}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{f1f17ff1-c652-45d3-bfc0-ff1d6b1bd388}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{97f6447d-e377-4509-ab8c-7ef2521c83a7}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{5e3763d9-1a66-42b1-99fc-87694d970aec}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{4a69daac-0b91-43e3-83fd-80ab9d53bcbd}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{a11dc408-a3c8-4ed0-b64e-6fc544f7e634}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{cd1ac188-87ea-42b0-a342-5ab47f1bd0cc}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{5d546d8e-63a0-42df-8b7f-6ab630af3eb0}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{09d8cbda-5915-4864-9d92-a237db861e04}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{53e347d8-26e8-43ab-bddc-58ed7dbcc950}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{78e6f0e1-13d6-469d-aee0-44d39ba12852}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{e377683d-99a0-4b81-be59-a4d1da5cb227}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{cbbf347a-8a3d-4b07-8e2f-2083134f210e}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{8505a4fb-d92b-4661-bd7b-a3eb4d79105f}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{27689c40-7901-4aba-917e-13b51f5a9874}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{68cb4061-281f-4d4f-aee2-c4f766e2a139}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{7d9f305c-eb7e-4f20-a2bb-cb68cd8a2806}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{0ef57dd5-fba8-440a-9c3e-d2e1642ca2d6}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{7AC8EA03-E4C0-4A5D-9682-385ADE7F8E6B}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{DEF13F80-F902-4FF6-9CB7-5F377EED67EC}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{17F2ABC9-95AA-4C17-AABE-861952A1BE5A}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{4BAF2CE6-3529-45FC-99AE-7798757CB956}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows Kits\10\ExtensionSDKs\{4314E280-54A8-4BF0-B03C-E7B8964DF718}"), deltDirs);

            // windows 8.1 extension SDK
            AddSubDirectories(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs"), "C1.*", deltDirs);
            // Same pattern under the 8.1 extension root, but with the broader "C1.*" filter,
            // followed by its own fixed GUID-named folders.
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{80c425aa-7f99-476e-91e6-985a13d33a21}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{9897a43d-0d6a-4b8c-9e1c-ff8e53badbd0}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{41547900-2869-4D72-85C4-6FC302BA29A5}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{e42e6aa5-b622-46ef-8b5d-8de2137556c7}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{62f7dad2-cdda-43be-a4d9-a49eec89cfa9}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{522df048-47a3-4b6f-aebf-4f99df75e659}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{3ab10036-f7e6-471a-a57b-e0d00a31ccc0}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{5351c8a8-a7b5-468f-85e2-349c8480fa02}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{0f51da09-7715-4ae3-988f-9b84b3471d0f}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{a3dafe05-c69e-4dfe-9f2a-b9524d3c9df3}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{2c258f3a-bffd-4b5a-b3d3-a859a227a889}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{4e0ed841-f4c6-4c13-a916-d9eba4e4f449}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{eb64a482-4e71-4dc3-a782-c5250d56379e}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{D7784107-798A-42F6-9A2F-501CBB5A8104}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{82bd46b8-158c-42cd-bc1b-92350ece097c}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{b69b83c2-8677-4d85-b9e5-20e80bebafdd}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{2ef30b67-078c-40cb-a483-9b20280f20f3}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{114a9a2a-ec8e-47a2-b4a7-f55686acf030}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{50a3c983-4749-41ec-825e-28c51c3d00ce}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{903cebf5-2ee4-473d-ad9b-e76753b7b704}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{8fd0b29c-d4db-421c-9eb4-9f5035181ed0}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{8283e2c6-63ae-418b-9ab0-81c7e7652a37}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{d7c74304-a68f-4cb5-8d98-0f176dc1907c}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{a86283d7-6957-45a1-9bde-4887b01a9e2f}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{3cc93380-430a-4339-92a4-699c87dee035}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{e22fd3db-fb76-4b74-a193-8d60dda3b196}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{f975718c-3304-4b7f-b6f9-6d485d9f11d2}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{f0abbe63-de58-4c40-b6ff-364d23c3ebe3}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs\{6b5739e0-804f-48af-b682-75dd0156167d}"), deltDirs);


            // windows phone 8.1 extension SDK
            AddSubDirectories(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\WindowsPhoneApp\v8.1\ExtensionSDKs"), "C1.*", deltDirs);
            // Same pattern again for the phone 8.1 extension root: wildcard children first, then
            // the fixed GUID-named folders one by one.
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\WindowsPhoneApp\v8.1\ExtensionSDKs\{aef9b657-732b-491b-8191-23c9382fa36e}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\WindowsPhoneApp\v8.1\ExtensionSDKs\{DA2E5FA2-DF31-44D3-AB11-43BC8BBD7E0D}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\WindowsPhoneApp\v8.1\ExtensionSDKs\{d53c7c66-ae58-4938-8236-3cb4ebd4d992}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\WindowsPhoneApp\v8.1\ExtensionSDKs\{40435436-64c7-4d60-a7f9-384746cb0976}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\WindowsPhoneApp\v8.1\ExtensionSDKs\{056bc5cd-1eb4-47ab-bbe0-91bba6f05a6a}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\WindowsPhoneApp\v8.1\ExtensionSDKs\{e5f0d536-48cc-4be2-ba1e-34bb4a68b0f7}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\WindowsPhoneApp\v8.1\ExtensionSDKs\{a839764e-1ac4-4e41-84bb-3b60db60e149}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\WindowsPhoneApp\v8.1\ExtensionSDKs\{2515e90f-7b90-4cad-96d2-bfbf7efc9b89}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\WindowsPhoneApp\v8.1\ExtensionSDKs\{03687159-c22f-4f31-a0df-e787ca1d3ca3}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\WindowsPhoneApp\v8.1\ExtensionSDKs\{4aa0f242-4348-43aa-9fde-d44da62df03e}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\WindowsPhoneApp\v8.1\ExtensionSDKs\{AEAECE2F-5A47-447D-811C-6FF1DA0AB263}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\WindowsPhoneApp\v8.1\ExtensionSDKs\{d2095d55-3898-490a-9352-d9b4b64d8e73}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\WindowsPhoneApp\v8.1\ExtensionSDKs\{e4492844-1aa0-48c3-8fec-21d9ef15d12d}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\WindowsPhoneApp\v8.1\ExtensionSDKs\{d6d57fdd-682b-43d3-8449-ff6c1c02cdd0}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\WindowsPhoneApp\v8.1\ExtensionSDKs\{61f580ba-35b5-47d9-b9b7-120886c45b41}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\WindowsPhoneApp\v8.1\ExtensionSDKs\{3AD33FEF-687B-4065-8655-2654A92BD55B}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\WindowsPhoneApp\v8.1\ExtensionSDKs\{9cccba5f-0905-496c-9447-2c972bb3d2b7}"), deltDirs);
            CheckIfDirExists(Path.Combine(MiscOps.GetPgmFiles(), @"Microsoft SDKs\WindowsPhoneApp\v8.1\ExtensionSDKs\{2a189e2c-2214-46fd-b2b5-c65d8be1dffe}"), deltDirs);

            // The list can be empty; DeleteC1Folders treats that as success with nothing to do.
            return deltDirs;
        }

        /// <summary>
        /// Deletes all the directories and sub-folders that are considered to be VelteNor
        /// </summary>
        /// <returns>True if all directories could be renamed and deleted, false otherwise</returns>
        internal static bool DeleteC1Folders()
        {
            // init
            bool cancelDeletion = false;
            // Starts true and turns false only when a folder's final recursive delete throws;
            // failed deletes of single files do not change it.
            bool allDeleted = true;
            // A fresh record document replaces any earlier one on every call, so renames from a
            // previous run can no longer be reverted after this point. RenameDirAndFiles appends
            // File entries under Files and Dir entries under Dirs, and both revert paths read them
            // back by those element names.
            Vars._renamedFilesAndFolders = new XDocument();
            XElement root = new XElement("C1Cleaner");
            root.Add(new XElement("Files"));
            root.Add(new XElement("Dirs"));
            Vars._renamedFilesAndFolders.Add(root);

            // get all deletable directories
            List<string> deltDirs = DirectoryOps.GetDeletableDirs();

            // see if no deletable dirs exist
            if (!deltDirs.Any())
            {
                // Nothing was found, so the method logs and returns true without touching the
                // disk, and the record document stays empty.
                MiscOps.AddToLog("DelFldrlog", "");   // delete folder
                MiscOps.AddToLog("Resultlog", "Truelog");    // operation successful
                return true;  // no files to delete
            }

            // rename directories and subfolders
            foreach (string dir in deltDirs)
            {
                // Only the contents of each listed folder are renamed, never the folder itself, so
                // the paths in deltDirs stay valid for the delete loop below. The first failure
                // stops the loop, leaving later folders untouched.
                if (!DirectoryOps.RenameDirAndFiles(dir))
                {
                    cancelDeletion = true;
                    break;
                }
            }

            // if cancelling
            if (cancelDeletion)
            {
                // The undo moves every recorded file back first and then every recorded folder in
                // reverse order. It mirrors RevertC1Folders but returns false on the first failed
                // move instead of just stopping.
                MiscOps.AddToLog("RevFlsFldrlog", "");   // revert files and folders
                foreach (XElement e in Vars._renamedFilesAndFolders.Root.Descendants("File"))
                {
                    string currName = e.Attribute("New").Value;
                    string origName = e.Attribute("Old").Value;
                    try
                    {
                        MiscOps.AddToLog("RenFllog", "");  // rename file
                        MiscOps.AddToLog(currName, origName);    // log the renaming
                        File.Move(currName, origName);
                    }
                    catch (Exception ex)
                    {
                        // A failed restore ends the undo at once, so the records after it keep
                        // their numbered names on disk.
                        MiscOps.LogException(ex);
                        return false;
                    }
                }

                // Example: renaming D\Alpha to D\0 is recorded first, then, inside it, D\0\Beta to
                // D\0\0 and file D\0\x.txt to D\0\0.fl. Files are restored while D\0 still has its
                // new name, so D\0\0.fl goes back to D\0\x.txt. Reversing the Dir list then
                // restores D\0\0 to D\0\Beta before D\0 goes back to D\Alpha.
                foreach (XElement e in Vars._renamedFilesAndFolders.Root.Descendants("Dir").Reverse())
                {
                    string currName = e.Attribute("New").Value;
                    string origName = e.Attribute("Old").Value;
                    try
                    {
                        MiscOps.AddToLog("RenDirlog", "");  // rename directory
                        MiscOps.AddToLog(currName, origName);    // log the renaming
                        Directory.Move(currName, origName);
                    }
                    catch (Exception ex)
                    {
                        MiscOps.LogException(ex);
                        return false;
                    }
                }

                // Even a complete revert returns false, because no folder was deleted.
                return false;
            }

            // delete folders
            foreach (string dir in deltDirs)
            {
                // delete all files and folders inside directory
                string[] files = Directory.GetFiles(dir, "*.*", SearchOption.TopDirectoryOnly);
                // Top-level files are deleted one at a time, and a failure is only logged;
                // whatever remains is left for the recursive Directory.Delete below.
                foreach (string file in files)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        MiscOps.LogException(ex);
                    }
                }

                // delete the folder itself; one that can't be deleted fails the step after the others are deleted
                try
                {
                    // The recursive flag removes the numbered subfolders left by RenameDirAndFiles
                    // together with everything inside them.
                    Directory.Delete(dir, true);
                }
                catch (Exception ex)
                {
                    MiscOps.LogException(ex);
                    allDeleted = false;
                }
            }

            // complete
            MiscOps.AddToLog("DelFldrlog", "");   // delete folder
            // The logged result is true only when every listed folder was removed.
            MiscOps.AddToLog("Resultlog", allDeleted ? "Truelog" : "Falselog");    // operation result

            return allDeleted;
        }

        /// <summary>
        /// Reverts directory name and files to their original name
        /// </summary>
        internal static void RevertC1Folders()
        {
            // Restores the names recorded by the most recent DeleteC1Folders call. The first move
            // that throws is logged and ends the revert, leaving later entries unrestored. Files
            // go back before folders so that each file's recorded path, which uses its folder's
            // new name, still exists when it is moved.
            MiscOps.AddToLog("RevFlsFldrlog", "");  // revert files and folders
            foreach (XElement e in Vars._renamedFilesAndFolders.Root.Descendants("File"))
            {
                string currName = e.Attribute("New").Value;
                string origName = e.Attribute("Old").Value;
                try
                {
                    MiscOps.AddToLog("RenFllog", "");  // rename file
                    MiscOps.AddToLog(currName, origName);    // log the renaming
                    File.Move(currName, origName);
                }
                catch (Exception ex)
                {
                    MiscOps.LogException(ex);
                    return;
                }
            }

            // Reverse order restores the deepest folder renames first, before the parent renames
            // their recorded Old paths depend on.
            foreach (XElement e in Vars._renamedFilesAndFolders.Root.Descendants("Dir").Reverse())
            {
                string currName = e.Attribute("New").Value;
                string origName = e.Attribute("Old").Value;
                try
                {
                    MiscOps.AddToLog("RenDirlog", "");  // rename directory
                    MiscOps.AddToLog(currName, origName);    // log the renaming
                    Directory.Move(currName, origName);
                }
                catch (Exception ex)
                {
                    MiscOps.LogException(ex);
                    return;
                }
            }
        }

        /// <summary>
        /// Renames directory and all sub-folders and files to a number (to avoid long path name issues during deletion)
        /// </summary>
        /// <param name="dir">Full name of directory that needs to be renamed</param>
        /// <returns>true if rename is successful, false otherwise</returns>
        private static bool RenameDirAndFiles(string dir)
        {
            // Renames every top-level file to counter.fl starting at 0, then every subfolder to a
            // number above any numeric subfolder name, then recurses into the renamed subfolders.
            // Each move is appended to Vars._renamedFilesAndFolders, which must already hold Files
            // and Dirs elements. A move or record step that throws ends the whole walk with false,
            // and earlier moves stay in place for the caller to revert.
            MiscOps.AddToLog("RenFlsOfDirlog", dir);
            // A missing folder counts as success, so a listed path that has already gone does not
            // cancel the deletion.
            if (!Directory.Exists(dir))
            {
                return true;  // rename successful
            }

            // Example: files a.txt and b.dll become 0.fl and 1.fl, in the order Directory.GetFiles
            // returns them.
            int counter = 0;
            string[] files = Directory.GetFiles(dir, "*.*", SearchOption.TopDirectoryOnly);
            foreach (string file in files)
            {
                try
                {
                    MiscOps.AddToLog("RenFllog", "");  // rename file
                    MiscOps.AddToLog(file, Path.Combine(dir, counter.ToString() + ".fl"));    // log the renaming
                    File.Move(file, Path.Combine(dir, counter.ToString() + ".fl"));
                    // log
                    XElement newEl = new XElement("File", new XAttribute("Old", file),
                        new XAttribute("New", Path.Combine(dir, counter.ToString() + ".fl")));
                    // The record is added right after the move succeeds, so only moves that
                    // actually happened are ever reverted.
                    Vars._renamedFilesAndFolders.Root.Descendants("Files").FirstOrDefault().Add(newEl);
                    // next iteration
                    counter++;
                }
                catch (Exception ex)
                {
                    MiscOps.LogException(ex);
                    return false;
                }
            }

            // Subfolder numbering restarts above the largest numeric name already present, so a
            // target name never equals an existing numbered folder. For example, subfolders 0 and
            // Docs give a start of 1, so they become 1 and 2 in whichever order they are listed.
            counter = GetHighestNumberedSubDir(dir);
            string[] subDirs = Directory.GetDirectories(dir, "*.*", SearchOption.TopDirectoryOnly);
            foreach (string subDir in subDirs)
            {
                try
                {
                    MiscOps.AddToLog("RenDirlog", "");  // rename folder
                    MiscOps.AddToLog(subDir, Path.Combine(dir, counter.ToString()));    // log the renaming
                    Directory.Move(subDir, Path.Combine(dir, counter.ToString()));
                    // log
                    XElement newEl = new XElement("Dir", new XAttribute("Old", subDir),
                        new XAttribute("New", Path.Combine(dir, counter.ToString())));
                    // Dir records are appended parent before child because the recursion below
                    // runs after this loop; the revert relies on that order when it reverses the
                    // list.
                    Vars._renamedFilesAndFolders.Root.Descendants("Dirs").FirstOrDefault().Add(newEl);
                    // next iteration
                    counter++;
                }
                catch (Exception ex)
                {
                    MiscOps.LogException(ex);
                    return false;
                }
            }

            // The subfolders are listed again here because the ones above now carry numeric names;
            // the earlier array holds paths that no longer exist.
            foreach (string subDir in Directory.GetDirectories(dir, "*.*", SearchOption.TopDirectoryOnly))
            {
                if (!RenameDirAndFiles(subDir))
                {
                    // One failing subfolder aborts the whole walk back up to the caller.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds a directory path to a list if the directory exists on disk
        /// </summary>
        /// <param name="dirPath">Directory path go check if it exists</param>
        /// <param name="deltDirs">List the directory path is to be added to if it exists</param>
        private static void CheckIfDirExists(string dirPath, List<string> deltDirs)
        {
            // Null or empty paths are ignored without logging.
            if (string.IsNullOrEmpty(dirPath)) return;
            MiscOps.AddToLog("CheckDirExists", dirPath);    // log message
            try
            {
                if (!Directory.Exists(dirPath))
                {
                    MiscOps.AddToLog("Resultlog", "Falselog");  // folder does not exist
                    return;
                }

                // find if dirPath is a subdir of another dir that needs to be deleted, if so skip
                string tempDirPath = dirPath;
                // Walks up the parents of dirPath and skips it if any ancestor is already listed.
                // Matching uses plain string equality against DirectoryInfo.FullName, so the
                // ancestor must appear in the list in the same form.
                bool skipMe = false;
                // The walk stops at the drive root. For example, C:\A\B checks C:\A and then C:\
                // before the loop ends.
                while (new DirectoryInfo(tempDirPath).FullName != new DirectoryInfo(tempDirPath).Root.FullName)
                {
                    tempDirPath = new DirectoryInfo(tempDirPath).Parent.FullName;
                    if (deltDirs.Contains(tempDirPath))
                    {
                        skipMe = true;
                        break;
                    }
                }
                if (skipMe) return;

                // Only a path that exists and has no listed ancestor gets here, so the list never
                // holds a folder already covered by an earlier entry.
                deltDirs.Add(dirPath);
                MiscOps.AddToLog("Resultlog", "Truelog");   // folder exists
                MiscOps.AddToLog("AddDirlog", dirPath);     // add directory to delete list
            }
            catch (Exception ex)
            {
                // Exceptions from path parsing or the disk check are logged, and the path is left
                // out of the list.
                MiscOps.LogException(ex);
            }
        }

        /// <summary>
        /// Adds all sub directores of dirPath that match (filter) to the to list of deltdirs if it exists
        /// </summary>
        /// <param name="dirPath">Path of directory whose sub directories need to be checked</param>
        /// <param name="filter">Filter of sub directories (e.g. "C1.*")</param>
        /// <param name="deltDirs">List to append the directories to if sub directories match and exist</param>
        private static void AddSubDirectories(string dirPath, string filter, List<string> deltDirs)
        {
            // Unlike CheckIfDirExists, each match is added without looking for a listed ancestor.
            MiscOps.AddToLog("CheckDirExists", dirPath);    // log message
            try
            {
                if (!Directory.Exists(dirPath))
                {
                    // search directory itself doesn't exist
                    MiscOps.AddToLog("Resultlog", "Falselog");  // directory does not exist
                    return;
                }
                MiscOps.AddToLog("Resultlog", "Truelog");
                MiscOps.AddToLog("CheckDirExists", dirPath + "\\" + filter);    // log message
                // The filter is a wildcard applied only to the names of direct children. For
                // example, "C1.*" matches C1.Foo but not a folder nested one level deeper.
                if (!Directory.GetDirectories(dirPath, filter, SearchOption.TopDirectoryOnly).Any())
                {
                    // search directory exists, but search for sub directory returns nothing
                    MiscOps.AddToLog("Resultlog", "Falselog");  // directory does not exist
                    return;
                }

                // append all directories
                foreach (string dir in Directory.GetDirectories(dirPath, filter, SearchOption.TopDirectoryOnly))
                {
                    MiscOps.AddToLog("AddDirlog", dir);     // add directory to delete list
                    deltDirs.Add(dir);
                }
            }
            catch (Exception ex)
            {
                MiscOps.LogException(ex);
            }
        }

        /// <summary>
        /// Creates a guid (name) folder in the temp folder and returns true if successful, false otherwise
        /// </summary>
        /// <returns>true if creation of folder is successful, false otherwise</returns>
        internal static bool CreateTempDirectory()
        {
            try
            {
                // The path is built from the "temp" environment variable plus a new GUID, giving a
                // fresh folder name on each call. If the variable is unset, Path.Combine throws,
                // and the catch clears Vars._xtractFolder.
                string directory = Path.Combine(Environment.GetEnvironmentVariable("temp"), Guid.NewGuid().ToString());
                MiscOps.AddToLog(MiscOps.GetResourceString("CreateTempDirLog"), directory);   // log message
                // A relative temp setting is rejected, so the path stored below is always
                // absolute.
                if (!Path.IsPathRooted(directory))
                {
                    MiscOps.AddToLog(MiscOps.GetResourceString("CreateDirectoryErrorLog"), directory); // log relative path error
                    return false;
                }

                // the folder keeps the access rights inherited from the user's temp folder
                Directory.CreateDirectory(directory);
                // DeleteTemporaryDirectory later renames and removes whatever folder this field
                // holds.
                Vars._xtractFolder = directory;
                return true;
            }
            catch (Exception ex)
            {
                MiscOps.LogException(ex);
                // Cleared on failure, so a stale path from an earlier call is not left behind.
                Vars._xtractFolder = "";
                return false;
            }
        }

        /// <summary>
        /// Creates a directory if it doesn't exist with full control access for administrators
        /// </summary>
        /// <param name="dir">Directory to be created if it doesn't exist.</param>
        /// <returns>true if the directory is successfully created, false otherwise</returns>
        internal static bool CreateDirectory(string dir)
        {
            // Relative paths are rejected before anything is created. Directory.CreateDirectory
            // does nothing for a folder that already exists, so the access rule below is still
            // added to it.
            MiscOps.AddToLog(MiscOps.GetResourceString("CreateDirectoryLog"), dir); // log start of folder creation
            if (!Path.IsPathRooted(dir))
            {
                MiscOps.AddToLog(MiscOps.GetResourceString("CreateDirectoryErrorLog"), dir); // log relative path error
                return false;
            }

            try
            {
                // create directory
                Directory.CreateDirectory(dir);

                // full access to administrators
                DirectoryInfo info = new DirectoryInfo(dir);
                DirectorySecurity security = info.GetAccessControl();
                // The Administrators SID is resolved by well-known type, so it does not depend on
                // the localized group name.
                SecurityIdentifier adminsId = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                // With InheritOnly and both container and object inheritance, the entry is stored
                // on this folder as inheritable full control for the subfolders and files created
                // below it.
                security.AddAccessRule(new FileSystemAccessRule(adminsId,
                        FileSystemRights.FullControl,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly,
                        AccessControlType.Allow));
                // The changed ACL is written back. If this throws, the catch returns false even
                // though the folder itself was already created.
                info.SetAccessControl(security);
                return true;
            }
            catch (Exception ex)
            {
                MiscOps.AddToLog(MiscOps.GetResourceString("CreateDirectoryErrorLog"), dir); // log folder cannot be created
                MiscOps.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes the entire temp directory that was created
        /// </summary>
        internal static void DeleteTemporaryDirectory()
        {
            // Renaming first shortens every path below the temp folder, and if any rename fails
            // the folder is left as it is with no delete attempted. These renames are appended to
            // the same shared record document, so that document must already have its Files and
            // Dirs elements.
            try
            {
                // rename files and folders
                if (!DirectoryOps.RenameDirAndFiles(Vars._xtractFolder))
                {
                    // cannot rename all files and folders, something is wrong
                    return;
                }

                // delete files at base of temp directory
                string[] files = Directory.GetFiles(Vars._xtractFolder);
                // Top-level files go first; any failure jumps to the catch and skips the recursive
                // delete.
                foreach (string f in files)
                {
                    File.Delete(f);
                }

                // delete all top dir folders (this deletes all other files and folders)
                Directory.Delete(Vars._xtractFolder, true);
            }
            catch (Exception ex)
            {
                // All errors are only logged, and callers get no result.
                MiscOps.LogException(ex);
            }
        }

        /// <summary>
        /// Finds the next available sub-dir number available for a dir
        /// </summary>
        /// <param name="dir">dir whose sub-dir we are trying to find from</param>
        /// <returns>next highest sub-dir number</returns>
        private static int GetHighestNumberedSubDir(string dir)
        {
            // Returns one more than the largest non-negative numeric subfolder name, or 0 when
            // there is none. For example, subfolders 2, 7 and Temp give 8.
            int highest = 0;
            if (Directory.GetDirectories(dir, "*.*", SearchOption.TopDirectoryOnly).Count() == 0) return 0;
            foreach (string subDir in Directory.GetDirectories(dir, "*.*", SearchOption.TopDirectoryOnly))
            {
                string subDirLast = new DirectoryInfo(subDir).Name;
                try
                {
                    // Names that are not integers make int.Parse throw and are skipped by the
                    // empty catch.
                    int subDirInt = int.Parse(subDirLast);
                    // Uses >= so that a folder named 0 still raises the result to 1.
                    if (subDirInt >= highest)
                    {
                        highest = subDirInt + 1;
                    }
                }
                catch { }
            }
            return highest;
        }
    }
}
