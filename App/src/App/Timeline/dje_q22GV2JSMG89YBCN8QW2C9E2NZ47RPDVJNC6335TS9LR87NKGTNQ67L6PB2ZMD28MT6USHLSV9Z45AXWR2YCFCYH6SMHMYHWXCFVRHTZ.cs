/*
 * Implements aba for a page with radio buttons. It always reports itself valid and stores no
 * handlers, so its change event never fires. Which of two other aba implementations it returns
 * next depends on whether the second radio button is checked.
 */
using System;
using System.Windows.Controls;
namespace App.Timeline
{
	internal sealed partial class dje_q22GV2JSMG89YBCN8QW2C9E2NZ47RPDVJNC6335TS9LR87NKGTNQ67L6PB2ZMD28MT6USHLSV9Z45AXWR2YCFCYH6SMHMYHWXCFVRHTZ_ejd : nl, aba
	{
		ji aba.__n046dddae1e74c362c6677161()
		{
			return default(ji);
		}

		aba aba.__nf163bfeaf1b334a2d2186798()
		{
			bool? isChecked = secondOptionRadioButton.IsChecked;
			// IsChecked is nullable, so only true selects the first type; false or null selects
			// the other.
			if (isChecked.GetValueOrDefault() && isChecked.HasValue)
				return new dje_qL4Q6WGEKVV3ELT9GGX77ZMGP3WH4XZDLL3HLX5NBN4YQY2EGRNR6BT9WHWVP9JP5T8CL85HA3ZTNQGV6DUJPDH9H6WHNBE5PMTP4E9Q_ejd();

			return new dje_qZ42HVB7W6NZNYDL7H29PQG7BKBTBNSRA26FX7CP325VR9KHCRM29C265EFCZA9X3CX2AEUGWP4NUUHT48UR9HBN2N8EDCTY8TCWKQPZ_ejd();
		}

		bool aba.__n53c18ddc2bd416a203b8b613()
		{
			return true;
		}

		/// <summary>
		/// The handler is dropped because the state never changes.
		/// </summary>
		void aba.__nbb57624d3c51bec2fe633863(EventHandler handler)
		{
		}

		void aba.__n7bdf149522f596b222ae9b0c(EventHandler handler)
		{
		}
	}
}
