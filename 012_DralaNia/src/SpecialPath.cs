/*
 * Central list of file and folder locations. Per-user data sits under ApplicationData in a
 * vendor-and-product folder, which holds the settings file, a Data folder with the database file
 * and its image store, and an action folder with one subfolder per export target. Helper
 * executables and the category list are resolved beside the running assembly. Each path is rebuilt
 * from its parts on every get, and the five public static fields are assignable and feed the
 * derived paths, so assigning one changes every path built from it.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;

namespace DralaNia
{
    public static class SpecialPath
    {
        /// <summary>
        /// メーカー
        /// </summary>
        public static string Vendor
        {
            get
            {
                return "MIVOLIX";
            }
        }

        /// <summary>
        /// プロダクト
        /// </summary>
        public static string Product
        {
            get
            {
                return @"ScanSmart\Receipt";
            }
        }

        public static string SettingFileName
        {
            get
            {
                return "receipt.config";
            }
        }

        public static string DataBaseFolderName
        {
            get
            {
                return "Data";
            }
        }

        public static string DataBaseFileName
        {
            get
            {
                return "receipt.db";
            }
        }

        public static string DataBaseImageStoreFolderName
        {
            get
            {
                return "image";
            }
        }

        public static string ActionFolderName
        {
            get
            {
                return "action";
            }
        }

        public static string QuickBooksConfigFileName
        {
            get
            {
                return "Quickbooks.config";
            }
        }

        public static string XeroConfigFileName
        {
            get
            {
                return "Xero.config";
            }
        }

        public static string CategoryInformationFileName
        {
            get
            {
                return "CategoryInformation.txt";
            }
        }

        public static string QuickBooksFolderName = "Quickbooks";
        public static string XeroFolderName = "Xero";
        public static string MyobFolderName = "Myob";
        public static string QuickenFolderName = "Quicken";
        public static string QuickenSettingFileName = "Quicken.config";

        /// <summary>
        /// 実行モジュール(アセンブリ)のあるディレクトリ
        /// </summary>
        public static string ExecutingAssemblyDirectory
        {
            get
            {
                // Uses the assembly holding this code, so helper executables and the category file
                // resolve next to it wherever it is installed.
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }

        /// <summary>
        /// アプリケーションデータフォルダパス(ベースパス：ApplicationDataフォルダ）
        /// </summary>
        public static string AppDataFolder
        {
            get
            {
                // Per-user data root: ApplicationData\MIVOLIX\ScanSmart\Receipt, as Product holds
                // its own backslash.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path.Combine(Vendor, Product));
            }
        }

        public static string AppTempFolder
        {
            get
            {
                // A fixed subfolder of the user's temp path; nothing here creates it.
                return Path.Combine(Path.GetTempPath(), @"Mivolix\ScanSmart Receipt");
            }
        }

        public static string AppConfigFilePath
        {
            get
            {
                // Settings live directly in the per-user root, next to the Data and action
                // folders.
                return System.IO.Path.Combine(AppDataFolder, SettingFileName);
            }
        }

        /// <summary>
        /// Reads the install folder from the machine-wide registry on every get. It returns that
        /// folder only when the key exists and the directory is on disk, otherwise an empty string,
        /// so callers should test for empty rather than null.
        /// </summary>
        public static string OCRBaseFolder
        {
            get
            {
                var regPath = @"SOFTWARE\MIVOLIX\Mivolix Scan OCR Pro";
                // The using block disposes the key handle even on the early return inside it.
                using (var reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath))
                {
                    if (!(reg is null))
                    {
                        var path = (string)reg.GetValue("InstallFolder");
                        // Directory.Exists returns false for a null path, so a missing
                        // InstallFolder value also ends in the empty result.
                        if (Directory.Exists(path))
                        {
                            return path;
                        }
                    }
                }
                return string.Empty;
            }
        }

        public static string DataBaseFolder
        {
            get
            {
                return System.IO.Path.Combine(AppDataFolder, DataBaseFolderName);
            }
        }

        public static string ReceiptDBFilePath
        {
            get
            {
                return System.IO.Path.Combine(DataBaseFolder, DataBaseFileName);
            }
        }

        /// <summary>
        /// The folder that ReceiptUtility joins stored image file names onto.
        /// </summary>
        public static string ReceiptDBImageFolder
        {
            get
            {
                return Path.Combine(DataBaseFolder, DataBaseImageStoreFolderName);
            }
        }

        public static string ScanManagerExePath
        {
            get
            {
                return Path.Combine(ExecutingAssemblyDirectory, "ScanSmart.exe");
            }
        }

        public static string PdfConverterExePath
        {
            get
            {
                return Path.Combine(ExecutingAssemblyDirectory, "PDFConverter.exe");
            }
        }

        /// <summary>
        /// Parent folder of the per-target export subfolders below, each built from one of the
        /// static folder-name fields.
        /// </summary>
        public static string ActionConfigFolder
        {
            get
            {
                return Path.Combine(AppDataFolder, ActionFolderName);
            }
        }

        public static string QuickBooksFolderPath
        {
            get
            {
                return Path.Combine(ActionConfigFolder, QuickBooksFolderName);
            }
        }
        public static string QuickBooksConfigFilePath
        {
            get
            {
                // Nests two levels deep: action folder, then the target folder, then the config
                // file.
                return Path.Combine(QuickBooksFolderPath, QuickBooksConfigFileName);
            }
        }



        public static string CategoryInformationFilePath
        {
            get
            {
                // Resolved beside the assembly rather than under AppDataFolder, so all users of
                // one install share the same file.
                return Path.Combine(ExecutingAssemblyDirectory, CategoryInformationFileName);
            }

        }

        public static string QuickenFolderPath
        {
            get
            {
                return Path.Combine(ActionConfigFolder, QuickenFolderName);
            }
        }

        public static string QuickenSettingFilePath
        {
            get
            {
                // The folder comes from QuickenFolderName and the file from
                // QuickenSettingFileName, so either field can be reassigned to move this path.
                return Path.Combine(QuickenFolderPath, QuickenSettingFileName);
            }
        }

        public static string XeroFolderPath
        {
            get
            {
                return Path.Combine(ActionConfigFolder, XeroFolderName);
            }
        }

        public static string XeroConfigFilePath
        {
            get
            {
                return Path.Combine(XeroFolderPath, XeroConfigFileName);
            }
        }

        public static string MyObConfigFilePath
        {
            get
            {
                return Path.Combine(ActionConfigFolder, MyobFolderName);
            }
        }
    }
}
