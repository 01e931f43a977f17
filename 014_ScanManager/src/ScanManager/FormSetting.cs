/*
 * Holds form-recognition options plus a map that records, for each form id, whether that form is
 * enabled, and moves them to and from an INI section. File-level Load and Save open the INI file,
 * pick the section name from an optional root key, and hand off to the IniDocument overloads,
 * which define the key layout; Save then writes the document back. Constructors that take a file
 * name set defaults and then load. Clone goes through the copy constructor.
 */
using System;

using System.Collections.Generic;


using System.Globalization;

using System.Runtime.CompilerServices;

namespace ScanManager
{
	public class FormSetting : IFileNameSetting, ICloneable
	{

		public FormSetting()
		{
			Threashold = FormRecognitionThreashold.Middle;
			GenerateUnclassifiedForm = true;
			AutoRotation = true;
			DetectAll = true;
		}


		public FormRecognitionThreashold Threashold { get; set; }


		public bool GenerateUnclassifiedForm { get; set; }


		public bool ShowConfirmationDialog { get; set; }


		public bool AutoRotation { get; set; }


		public bool DetectAll { get; set; }
		/// <summary>
		/// Maps a form id to 1 (enabled) or 0 (disabled) as written by SetEnableState; Load can
		/// also place other integers here from the file.
		/// </summary>
		private Dictionary<Guid, int> formEnableState = new Dictionary<Guid, int>();

		private const string KeyName = "FormSetting";


		public FormSetting(string fileName)
		{
			Threashold = FormRecognitionThreashold.Middle;
			GenerateUnclassifiedForm = true;
			AutoRotation = true;
			DetectAll = true;
			LoadWithKey(fileName, KeyName);
		}




		public void Load(string fileName, string rootKey)
		{
			LoadWithKey(fileName, rootKey + ".FormSetting");
		}

		private void LoadWithKey(string fileName, string saveKey)
		{
			var document = new IniDocument();
			document.Load(fileName);
			Load(document, saveKey);
		}

		public void Load(IniDocument document, string sectionName)
		{

			// Each key has its own fallback when absent, so a missing section yields these values
			// whatever the constructor set. Any stored integer, in range or not, is cast to the
			// enum.
			Threashold = (FormRecognitionThreashold)document.GetValueAsInt(sectionName, "FormRecognitionThreashold", 1);

			// A flag is true for any stored value above zero, so 2 reads as true and -1 reads as
			// false.
			GenerateUnclassifiedForm = (document.GetValueAsInt(sectionName, "GenerateUnclassifiedForm", 1) > 0);

			ShowConfirmationDialog = (document.GetValueAsInt(sectionName, "ShowConfirmationDialog", 0) > 0);

			AutoRotation = (document.GetValueAsInt(sectionName, "AutoRotation", 1) > 0);

			DetectAll = (document.GetValueAsInt(sectionName, "DetectAll", 1) > 0);

			int formCount = document.GetValueAsInt(sectionName, "FormCount", 0);
			// Entries are added or overwritten, and entries already in the map but absent from the
			// file remain.
			for (int i = 0; i < formCount; i++)
			{
				try
				{
					// A missing or malformed Id makes the Guid constructor throw, and only that
					// entry is skipped.
					Guid id = new Guid(document.GetValueAsString(sectionName, "Form." + i.ToString(CultureInfo.InvariantCulture) + ".Id", string.Empty));

					int enabled = document.GetValueAsInt(sectionName, "Form." + i.ToString(CultureInfo.InvariantCulture) + ".Enabled", 0);
					formEnableState[id] = enabled;
				}
				catch
				{
					//ignore
				}
			}
		}

		public FormSetting(string fileName, string rootKey)
		{
			Threashold = FormRecognitionThreashold.Middle;
			GenerateUnclassifiedForm = true;
			AutoRotation = true;
			DetectAll = true;
			Load(fileName, rootKey);
		}

		public FormSetting(FormSetting formSetting)
		{
			Threashold = formSetting.Threashold;
			GenerateUnclassifiedForm = formSetting.GenerateUnclassifiedForm;
			AutoRotation = formSetting.AutoRotation;
			DetectAll = formSetting.DetectAll;
			ShowConfirmationDialog = formSetting.ShowConfirmationDialog;
			// The map holds only Guid keys and int values, so copying the entries gives the copy
			// an independent map.
			foreach (Guid id in formSetting.formEnableState.Keys)
			{
				formEnableState[id] = formSetting.formEnableState[id];
			}
		}

		public void Save(string fileName)
		{
			Save(fileName, string.Empty);
		}


		public void Save(IniDocument document, string sectionName)
		{

			document.SetValueAsInt(sectionName, "GenerateUnclassifiedForm", GenerateUnclassifiedForm ? 1 : 0);

			document.SetValueAsInt(sectionName, "FormRecognitionThreashold", (int)Threashold);

			document.SetValueAsInt(sectionName, "ShowConfirmationDialog", ShowConfirmationDialog ? 1 : 0);

			document.SetValueAsInt(sectionName, "AutoRotation", AutoRotation ? 1 : 0);

			document.SetValueAsInt(sectionName, "DetectAll", DetectAll ? 1 : 0);

			document.SetValueAsInt(sectionName, "FormCount", formEnableState.Count);

			// Indices follow the dictionary's enumeration order and run from 0 to FormCount − 1,
			// matching the loop in Load.
			int i = 0;
			foreach (Guid id in formEnableState.Keys)
			{
				document.SetValueAsString(sectionName, "Form." + i.ToString(CultureInfo.InvariantCulture) + ".Id", id.ToString());

				document.SetValueAsInt(sectionName, "Form." + i.ToString(CultureInfo.InvariantCulture) + ".Enabled", formEnableState[id]);
				i++;
			}
		}


		public IEnumerable<Guid> FormIDs
		{
			get
			{
				if (formEnableState == null)
				{
				}
				else
				{
					foreach (Guid id in formEnableState.Keys)
					{
						yield return id;
					}
				}
			}
		}

		public void Save(string fileName, string rootKey)
		{
			var document = new IniDocument();
			document.Load(fileName);
			string saveKey = FormSetting.KeyName;
			// Without a root key the section is "FormSetting"; with root "Job1" it is
			// "Job1.FormSetting".
			if (!string.IsNullOrEmpty(rootKey))
			{
				saveKey = rootKey + ".FormSetting";
			}
			Save(document, saveKey);
			document.Save(fileName);
		}

		public bool GetEnableState(Guid formId)
		{
			// Only an exact 1 counts as enabled; unknown ids and any other stored value read as
			// disabled.
			return formEnableState.ContainsKey(formId) && formEnableState[formId] == 1;
		}

		public void SetEnableState(Guid formId, bool enable)
		{
			if (formEnableState.ContainsKey(formId))
			{
				formEnableState[formId] = enable ? 1 : 0;
			}
			else
			{
				formEnableState.Add(formId, enable ? 1 : 0);
			}
		}

		public void ClearEnableState()
		{
			formEnableState.Clear();
		}

		public object Clone()
		{
			return new FormSetting(this);
		}
	}
}
