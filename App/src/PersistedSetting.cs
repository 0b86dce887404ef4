/*
 * Holds one key chosen from a fixed list of label pairs plus an on/off flag. It moves them between
 * a TransmissionProcessingPresenter, a SceneDocument and a "flag|key" text form. Static copies of
 * both values are the defaults for new instances and are overwritten when SetElement reads back a
 * user edit. GetTitle writes the text form, and HasTitle parses it back into the instance.
 */
using App.Views;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

public sealed class PersistedSetting : IHostedView
{
    /// <summary>
    /// A key matches a pair when it equals either label, ignoring case under the invariant culture.
    /// </summary>
    private static readonly IReadOnlyCollection<PackedStringPair> Filters;
    private static string _filter;
    private static bool _previewSlippingCorrectionEnabled;
    private string _filterName;
    private bool _previewSlippingCorrectionEnabledProperty;
    private static readonly char[] _separator;

    static PersistedSetting()
    {
        _filter = ResourceStrings4.GetString(-194546725);
        _previewSlippingCorrectionEnabled = true;
        _separator = new char[] { '|' };
        Filters = PackedStringPair.CreateList().ToArray<PackedStringPair>();
    }

    public PersistedSetting()
    {
        this.SetCurrentKey(_filter);
        this.SetActive(_previewSlippingCorrectionEnabled);
    }

    /// <summary>
    /// A null flag or an empty filter keeps the static default. A non-empty filter must match a
    /// pair or ArgumentOutOfRangeException is thrown; it is stored as given, not as PrimaryLabel.
    /// </summary>
    public PersistedSetting(bool? previewSlippingCorrectionEnabled, string filter) : this()
    {
        var filterValue = filter;
        if (previewSlippingCorrectionEnabled != null)
        {
            this.SetActive(previewSlippingCorrectionEnabled.Value);
        }
        if (string.IsNullOrEmpty(filterValue))
        {
            return;
        }
        if (!Filters.Any((x) => StringEquals(x, filterValue)))
        {
            throw new ArgumentOutOfRangeException(nameof(filter));
        }
        this.SetCurrentKey(filterValue);
    }

    private static bool StringEquals(PackedStringPair filter, string stringFilter)
    {
        if (string.Compare(stringFilter, filter.PrimaryLabel, StringComparison.InvariantCultureIgnoreCase) == 0)
        {
            return true;
        }
        return string.Compare(stringFilter, filter.SecondaryLabel, StringComparison.InvariantCultureIgnoreCase) == 0;
    }

    public string GetCurrentKey()
    {
        return this._filterName;
    }

    private void SetCurrentKey(string value)
    {
        this._filterName = value;
    }

    public bool IsActive()
    {
        return this._previewSlippingCorrectionEnabledProperty;
    }

    private void SetActive(bool value)
    {
        this._previewSlippingCorrectionEnabledProperty = value;
    }

    /// <summary>
    /// Fills the presenter with every pair as a PrimaryLabel/SecondaryLabel item and preselects the
    /// current key and flag.
    /// </summary>
    public UIElement CreateElement()
    {
        var presenter = new TransmissionProcessingPresenter();
        var e = Filters.Select(filter => new KeyValuePair<string, string>(filter.PrimaryLabel, filter.SecondaryLabel));
        presenter.SetItems(e);
        presenter.SelectValue(GetCurrentKey());
        presenter.SetPrimarySelected(IsActive());
        return presenter;
    }

    /// <summary>
    /// Null or any other element type throws. Values are copied only after a user change, into both
    /// this instance and the static defaults.
    /// </summary>
    public void SetElement(UIElement presenter)
    {
        var p = presenter as TransmissionProcessingPresenter;
        if (p == null)
        {
            throw new ArgumentOutOfRangeException(nameof(presenter));
        }
        if (p.HasUserChanged())
        {
            var selectedFilter = p.GetSelectedValue();
            this.SetCurrentKey(selectedFilter);
            _filter = selectedFilter;
            bool enabled;
            this.SetActive(enabled = p.IsPrimarySelected());
            _previewSlippingCorrectionEnabled = enabled;
        }
    }

    /// <summary>
    /// Does nothing unless Tag is a SceneDocument.
    /// </summary>
    public void Attach(Skeleton skeleton)
    {
        var document = skeleton.Tag as SceneDocument;
        if (document != null)
        {
            this.SetCurrentKey(document.GetSettings().PrimaryLabel);
            this.SetActive(document.IsEnabled());
        }
    }

    /// <summary>
    /// Produces for example "True|key", the form HasTitle parses.
    /// </summary>
    public string GetTitle()
    {
        var p = IsActive();
        var separator = _separator[0].ToString();
        return string.Join(separator,
            p.ToString(CultureInfo.InvariantCulture),
            GetCurrentKey());
    }

    /// <summary>
    /// Needs at least two '|'-separated parts; extra parts are ignored. On success it stores the
    /// matching pair's PrimaryLabel and the flag; every false return leaves the instance unchanged.
    /// </summary>
    public bool HasTitle(string v)
    {
        if (v is null)
        {
            return false;
        }

        var subvalues = v.Split(_separator);
        if (subvalues.Count() < 2)
        {
            return false;
        }

        var boolConverted = bool.TryParse(subvalues[0], out var p);
        if (!boolConverted)
        {
            return false;
        }
        var filter = Filters.FirstOrDefault(x => StringEquals(x, subvalues[1]));
        if (string.IsNullOrEmpty(filter.PrimaryLabel))
        {
            return false;
        }

        SetCurrentKey(filter.PrimaryLabel);
        SetActive(p);
        return true;
    }
}
