using System;
using System.Linq;
using cytaRia;
using zensaNix;

/// <summary>
/// Представляет описание ViewModel сведений о графических процессорах.
/// </summary>
public sealed class GpuViewModel : ViewModelBase
{
	/// <summary>
	/// В настоящий момент используется графический процессор?
	/// </summary>
	private bool isGpuInUseNow;

	/// <summary>
	/// У основного графического процессора возможности интегрированных графических чипов,
	/// а у альтернативного - дискретного графического чипа (отдельного видеоадаптера)?
	/// </summary>
	private bool isPrimaryIntegratedAndSecondaryDiscrete;

	/// <summary>
	/// Модель основного графического процессора.
	/// </summary>
	private string primaryGpuModel;

	/// <summary>
	/// Модель альтернативного графического процессора.
	/// </summary>
	private string secondaryGpuModel;

	/// <summary>
	/// Видно ли предупреждение о том, что используется графический процессор?
	/// </summary>
	private bool isHintAboutGpuVisible;

	/// <summary>
	/// Модели графических процессоров, выполняющих основной процессинг.
	/// </summary>
	private string gpuModelsInUse;

	/// <summary>
	/// Выполняет инициализацию ViewModel.
	/// </summary>
	internal void RefreshGpuInfo()
	{
		var primaryGpu = GpuCatalog.GetDefaultAdapter();
		this.PrimaryGpuModel = primaryGpu != null ? primaryGpu.Name : string.Empty;

		var gpus = GpuCatalog.GetAllAdapters();
		// Takes the first adapter that is neither the default one nor integrated. When nothing
		// qualifies, the name is empty, not null.
		var secondaryGpu = gpus.FirstOrDefault(x => x != GpuCatalog.GetDefaultAdapter() && !x.IsIntegrated);
		this.SecondaryGpuModel = secondaryGpu != null ? secondaryGpu.Name : string.Empty;

		// True only when an integrated primary coexists with a discrete alternative. The public
		// getter also requires IsGpuInUseNow.
		this.IsPrimatyGpuIntegratedAndSecondaryGpuIsDiscrete = primaryGpu != null && primaryGpu.IsIntegrated && secondaryGpu != null;

		this.GpuModelsInUse = string.Join(ResourceStrings4.GetString(-194524041), GpuCatalog.GetSelectedAdapters().Select(x => x.Name));
		// The hint shows unless the stored model matches the current primary, ignoring case. With
		// no stored value the default is empty, so an empty primary name also hides the hint.
		this.IsHintAboutGpuVisible = !this.PrimaryGpuModel.Equals(
			RegistryHelper.RestoreStringValue(ResourceStrings4.GetString(-194524032), string.Empty),
			StringComparison.InvariantCultureIgnoreCase);
	}

	/// <summary>
	/// Скрывает предупреждение и сохраняет модель основного графического процессора в настройках.
	/// </summary>
	public void DismissGpuHint()
	{
		// The hint is hidden at once, even when there is no model to store.
		this.IsHintAboutGpuVisible = false;

		// An empty model is never stored. The next refresh then compares against the old stored
		// value again.
		if (!string.IsNullOrEmpty(this.PrimaryGpuModel))
		{
			RegistryHelper.StoreValueForCurrentUser(
				ResourceStrings4.GetString(-194524032),
				this.PrimaryGpuModel);
		}
	}

	/// <summary>
	/// В настоящий момент используется графический процессор?
	/// </summary>
	public bool IsGpuInUseNow
	{
		get
		{
			return this.isGpuInUseNow;
		}
		internal set
		{
			// The two derived properties below read IsGpuInUseNow in their getters, so they are
			// re-announced whenever it changes.
			if (this.SetPropertyValue(value, ref this.isGpuInUseNow, ResourceStrings4.GetString(-194523986)))
			{
				this.OnPropertiesChanged(new[] { ResourceStrings4.GetString(-194523982), ResourceStrings4.GetString(-194523938) });
			}
		}
	}

	/// <summary>
	/// У основного графического процессора возможности интегрированных графических чипов,
	/// а у альтернативного - дискретного графического чипа (отдельного видеоадаптера)?
	/// </summary>
	public bool IsPrimatyGpuIntegratedAndSecondaryGpuIsDiscrete
	{
		get
		{
			// While no GPU is in use this reports false, whatever the stored flag holds.
			if (this.isPrimaryIntegratedAndSecondaryDiscrete)
			{
				return this.IsGpuInUseNow;
			}
			return false;
		}
		private set
		{
			var newValue = value;
			// The hint getter depends on this flag, so a change must re-announce the hint too.
			if (this.SetPropertyValue(newValue, ref this.isPrimaryIntegratedAndSecondaryDiscrete, ResourceStrings4.GetString(-194523938)))
			{
				this.OnPropertyChanged(ResourceStrings4.GetString(-194523982));
			}
		}
	}
	
	/// <summary>
	/// Модель основного графического процессора.
	/// </summary>
	public string PrimaryGpuModel
	{
		get
		{
			return this.primaryGpuModel;
		}
		private set
		{
			this.SetPropertyValue(value, ref this.primaryGpuModel, ResourceStrings4.GetString(-194523388));
		}
	}

	/// <summary>
	/// Модель альтернативного графического процессора.
	/// </summary>
	public string SecondaryGpuModel
	{
		get
		{
			return this.secondaryGpuModel;
		}
		private set
		{
			this.SetPropertyValue(value, ref this.secondaryGpuModel, ResourceStrings4.GetString(-194523350));
		}
	}

	/// <summary>
	/// Видно ли предупреждение о том, что используется графический процессор?
	/// </summary>
	public bool IsHintAboutGpuVisible
	{
		get
		{
			// Visible only if not dismissed, no integrated/discrete pair is being reported, and a
			// GPU is in use.
			if (!this.isHintAboutGpuVisible)
			{
				return false;
			}
			if (this.IsPrimatyGpuIntegratedAndSecondaryGpuIsDiscrete)
			{
				return false;
			}
			return this.IsGpuInUseNow;
		}
		private set
		{
			var newValue = value;
			this.SetPropertyValue(newValue, ref this.isHintAboutGpuVisible, ResourceStrings4.GetString(-194523982));
		}
	}

	/// <summary>
	/// Модели графических процессоров, выполняющих основной процессинг.
	/// </summary>
	public string GpuModelsInUse
	{
		get
		{
			return this.gpuModelsInUse;
		}
		private set
		{
			this.SetPropertyValue(value, ref this.gpuModelsInUse, ResourceStrings4.GetString(-194523342));
		}
	}
}
