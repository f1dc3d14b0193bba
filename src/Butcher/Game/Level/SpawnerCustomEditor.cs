using System;
using UnityEngine;

namespace Butcher.Game.Level
{
	/// <summary>
	/// Attribute used to tell the editor that a spawner property has a sub-property
	/// set that can be edited. It simplifies editing combined data encoded in a single
	/// value in a spawner.
	/// <para>
	/// Use this attribute on properties in classes derived from <see cref="Spawner"/>
	/// and put the <see cref="Type"/> of a derived class of <see cref="SpawnerCustomEditor"/>
	/// as parameter.
	/// </para>
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class SpawnerCustomEditorAttribute : Attribute
	{
		/// <summary>
		/// Expected to be a type derived from SpawnerCustomEditor.
		/// </summary>
		public Type editor;

		public SpawnerCustomEditorAttribute(Type editor)
		{
			this.editor = editor;
		}
	}

	/// <summary>
	/// Abstract class to be derived to create an editor for a property of type
	/// <see cref="Spawner"/>. It has all necessary classes overloaded.
	/// <para>
	/// To associate this editor with a property in a class derived from <see cref="Spawner"/>,
	/// use <see cref="SpawnerCustomEditorAttribute"/>.
	/// </para>
	/// <para>
	/// Declare the constructor of derived classes to be protected so that the class cannot be
	/// instantiated directly.
	/// </para>
	/// </summary>
	public abstract class SpawnerCustomEditor
	{
		/// <summary>
		/// Name of the edited property and the spawner that holds it.
		/// </summary>
		public string propertyName;
		public Spawner spawner;

		/// <summary>
		/// Sets the initial data based on the property value. It will be called once only.
		/// <para>
		/// This callback is guaranteed to be only called after all connected inspectors
		/// have been called for the first time. This ensures that all data is ready when
		/// using a property-based editor like this one.
		/// </para>
		/// </summary>
		/// <param name="data">The property's current content</param>
		public abstract void SetData(object data);

		/// <summary>
		/// GUI drawer callback. Use that method to draw the editor for the property.
		/// </summary>
		/// <param name="changed">Set this variable to <c>true</c> to notify Undo systems that this callback changed the data.</param>
		public abstract void DrawEditor(ref bool changed);

		/// <summary>
		/// Supplementary GUI drawer callback. Use it to draw visual aids for editing such
		/// as circles and more.
		/// </summary>
		public abstract void DrawGizmos();

		/// <summary>
		/// Returns the content of the editor. This is used by editors to update properties
		/// based on what this callbacks returns.
		/// </summary>
		/// <returns>The actual data of the property</returns>
		public abstract object GetData();

		/// <summary>
		/// Protected so that only derived classes can call it.
		/// </summary>
		protected SpawnerCustomEditor()
		{
		}
	}
}
