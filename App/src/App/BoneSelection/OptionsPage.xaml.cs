/*
 * Wizard step whose next page depends on the SecondOption check box. Its title string and its
 * action are both produced through ResourceLoader calls with this page as the argument. Its
 * boolean query returns true, and handler registrations are discarded, so subscribers are never
 * stored.
 */
using System;

// ReSharper disable once CheckNamespace
namespace App.BoneSelection
{
	internal sealed partial class OptionsPage : WizardPageBase, IWizardStep
	{
		LoadStatus IWizardStep.__n4c24cf18f0b764a9e0179901() => LoadStatus.__n4a8d44c5226942f9b5460d19;
		string IWizardStep.__n304c8b8c57d693ed7deee5fb() => (string)ResourceLoader.jgh().hac(ResourceLoader.jgi(), "p?d0QIt)rt", new object[] { this }, null, null);
		void IWizardStep.__n577ccff98cfbd30a4e286232()
		{
			ResourceLoader.jgh().hac(ResourceLoader.jgi(), "6go>JIt)rt", new object[] { this }, null, null);
		}

		/// <summary>
		/// IsChecked is a bool?, so only true picks AlternatePage; false or null (indeterminate)
		/// picks ActionResultWindow. Every call creates a new page.
		/// </summary>
		IWizardStep IWizardStep.__n7e92902fd3b447594a2aa19b() => SecondOption.IsChecked == true
			? new AlternatePage()
			: new ActionResultWindow() as IWizardStep;

		bool IWizardStep.__n5b42ea439ea708d0bfa83d4f() => true;
		void IWizardStep.__n39271a0ba7a0e21528c139f4(EventHandler value)
		{
		}

		void IWizardStep.__n0c80304c11e6413a94e66a12(EventHandler value)
		{
		}
	}
}
