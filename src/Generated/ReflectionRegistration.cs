/*
 * Registers the Android masked-edit binder type, found by name, at module load; lookup failure
 * throws.
 */
using System;

namespace SolmeTix.Generated
{
	internal static class ReflectionRegistration
	{
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Initialize()
		{
			SolmeTix.Trimming.ReflectionTypes.Register(Type.GetType("SolmeTix.MaskedEdit.MaskedEditWithMaskedEditorFrameBinder, SolmeTix.MaskedEdit.Android", true)!);
		}
	}
}
