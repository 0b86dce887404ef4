/*
 * Fills an object's fields from a compiled effect by reflection, covering public and non-public
 * instance fields. Each field whose name matches an effect parameter or technique receives it,
 * whether the field is typed as a wrapper subclass, a raw EffectParameter or an EffectTechnique.
 * Wrappers keep the parameter they are given through Init.
 */
using System;
using SharpDX.Toolkit.Graphics;
using System.Reflection;

namespace evveTix.SharpDXIntegration
{
	public abstract class EffectParameterWrapper
	{
		protected EffectParameter param;
		public void Init(EffectParameter param)
		{
			this.param = param;
		}
		public static void BindParameters(object obj, Effect effect)
		{
			var fields = obj.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			foreach (var f in fields)
				if (f.FieldType.IsSubclassOf(typeof(EffectParameterWrapper)))
				{
					var pwr = (EffectParameterWrapper)f.GetValue(obj);
					if (pwr == null)
						pwr = (EffectParameterWrapper)f.FieldType.GetConstructor(Type.EmptyTypes).Invoke(null);
					var param = effect.Parameters[f.Name];
					pwr.Init(param);
					f.SetValue(obj, pwr);
				}
				else if (f.FieldType == typeof (EffectParameter))
				{
					var param = effect.Parameters[f.Name];
					f.SetValue(obj, param);
				}
				else if (f.FieldType == typeof (EffectTechnique))
				{
					EffectTechnique technique = effect.Techniques[f.Name];
					f.SetValue(obj, technique);
				}
		}
	}
}
