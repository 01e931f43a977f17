/*
 * Collects files and hands their folder to an external receipt application, which is started with
 * a move-import command. DoAction starts the process and returns without waiting for it to finish.
 * Cancel reports false, and Save and SetParameter are not supported.
 */
using Mivolix.Action;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace ScanManager
{
    class TransferReceiptAction : IAction
    {
        /// <summary>
        /// Fixed type identifier returned by TypeId.
        /// </summary>
        public static Guid ReceiptID = new Guid("44BB540B-E5ED-4B95-B14D-6B7D3D69916F");

        List<IFileInfo> sendFiles = new List<IFileInfo>();

        public Guid TypeId
        {
            get { return ReceiptID; }
        }
        public Guid Id { get; set; }
        public string Name { get; set; }

        public event ProgressChangedEventHandler ProgressChanged;

        public void AddFile(IFileInfo fileInfo)
        {
            //AddFileが起動されるたびに実行する
            sendFiles.Add(fileInfo);
        }

        public bool Cancel()
        {
            return false;
        }

        public void DoAction()
        {
            // Does nothing when no files have been added.
            if (sendFiles.Count == 0) return;

            // Only the first file's directory is passed to the external application.
            string dir = Path.GetDirectoryName(sendFiles[0].FileName);

            string exe = ScanManager.SpecialPath.ReceiptAppPath();
            string param = $"/import move /folder \"{dir}\"";

            ProcessStartInfo pInfo = new ProcessStartInfo(exe, param);
            pInfo.UseShellExecute = false;

            // The Process object is disposed at once. The started application keeps running on its
            // own.
            using (var pro = Process.Start(pInfo)) {
            }
        }

        public void Save(string fileName)
        {
            throw new NotSupportedException();
        }

        public void SetParameter(string name, object value)
        {
            throw new NotSupportedException();
        }
    }
}
