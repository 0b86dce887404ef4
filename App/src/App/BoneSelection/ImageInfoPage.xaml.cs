/*
 * Wizard step with fixed answers: a constant LoadStatus, a string from StringTable, an action that
 * does nothing, and a boolean query that returns true. Handler registrations are ignored.
 */
using System;

// ReSharper disable once CheckNamespace
namespace App.BoneSelection
{
	internal sealed partial class ImageInfoPage : WizardPageBase, IWizardStep
	{
		LoadStatus IWizardStep.__n4c24cf18f0b764a9e0179901() => LoadStatus.__n94a72b0caa3845d7801ec1ad;
		string IWizardStep.__n304c8b8c57d693ed7deee5fb() => StringTable.iww(1475689235);
		void IWizardStep.__n577ccff98cfbd30a4e286232()
		{
		}

		/// <summary>
		/// This step has no follow-on; asking for one throws.
		/// </summary>
		IWizardStep IWizardStep.__n7e92902fd3b447594a2aa19b() => throw new NotSupportedException();
		bool IWizardStep.__n5b42ea439ea708d0bfa83d4f() => true;
		void IWizardStep.__n39271a0ba7a0e21528c139f4(EventHandler value)
		{
		}

		void IWizardStep.__n0c80304c11e6413a94e66a12(EventHandler value)
		{
		}
	}
}
