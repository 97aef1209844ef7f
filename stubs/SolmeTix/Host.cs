// Stands in for the app framework host that loads this plug-in (not served here): the module base,
// the composition batch, the binding controller base and the reflection registry, with plain
// working behaviour and only the members that src/ and the start call.
using System;
using System.Collections.Generic;

namespace SolmeTix
{
	public abstract class Module
	{
		public abstract void RegisterServices(ICompositionBatch batch);
	}

	public interface ICompositionBatch
	{
		void RegisterController<T>(Func<T> factory) where T : class;

		T ResolveController<T>() where T : class;
	}

	/// <summary>Holds the controller factories that modules register.</summary>
	public class CompositionBatch : ICompositionBatch
	{
		private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();

		public void RegisterController<T>(Func<T> factory) where T : class
		{
			_factories[typeof(T)] = factory;
		}

		public T ResolveController<T>() where T : class
		{
			return (T)_factories[typeof(T)]();
		}
	}

	/// <summary>Joins a platform view with a cross-platform frame.</summary>
	public abstract class BindingController<TView, TFrame>
		where TView : class
		where TFrame : class
	{
		public TView View { get; private set; } = null!;

		public TFrame Frame { get; private set; } = null!;

		/// <summary>The host's call: attaches the view and the frame, then binds them.</summary>
		public void Attach(TView view, TFrame frame)
		{
			View = view;
			Frame = frame;
			Bind();
		}

		/// <summary>The host's call: unbinds the view from the frame.</summary>
		public void Detach()
		{
			Unbind();
		}

		protected abstract void Bind();

		protected virtual void Unbind()
		{
			View = null!;
			Frame = null!;
		}
	}

	public enum InputType
	{
		Default,
		Text,
		Numeric,
		PhoneNumber,
		PhoneNumeric,
		Email,
		Password
	}

	public enum EditorRequestType
	{
		Done,
		Next,
		Send,
		Previous,
		Go,
		Search
	}
}

namespace SolmeTix.Trimming
{
	/// <summary>The types kept for reflection, registered when their assembly loads.</summary>
	public static class ReflectionTypes
	{
		private static readonly HashSet<Type> _types = new HashSet<Type>();

		public static void Register(Type type)
		{
			lock (_types)
				_types.Add(type);
		}

		public static bool IsRegistered(Type type)
		{
			lock (_types)
				return _types.Contains(type);
		}
	}
}
