/*
 * Declares the exported handlers that map a property-grid target to the object its properties are
 * read from and the object they are written to. The generic bases cast the untyped target to
 * TTarget, so a target of another type throws InvalidCastException. Deferred handlers also offer a
 * subscription that fires when the underlying metadata reference changes between resolved and
 * unresolved, built by CreateDeferredReferenceResolvedSubscription. Each handler is exported with
 * a key and target type, and each of its delegates returns null for a null target.
 */
using System;
using RALROVO.Core.Collections;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	public abstract class PropertyTargetHandlerBase<TTarget> : IPropertyTargetHandler
	{
		public abstract object GetGetTarget(TTarget target);

		public abstract object GetSetTarget(TTarget target);

		object IPropertyTargetHandler.GetGetTarget(object target) => GetGetTarget((TTarget)target);

		object IPropertyTargetHandler.GetSetTarget(object target) => GetSetTarget((TTarget)target);
	}

	public abstract class DeferedPropertyTargetHandlerBase<TTarget> : PropertyTargetHandlerBase<TTarget>, IDeferredPropertyTargetHandler
	{
		public abstract IDisposable CreateResolvedChangedSubscription(TTarget target, Action onResolvedChanged);

		IDisposable IDeferredPropertyTargetHandler.CreateResolvedChangedSubscription(object target, Action onResolvedChanged) => CreateResolvedChangedSubscription((TTarget)target, onResolvedChanged);
	}

	public static class PropertyTargetHandlerDeclarations
	{
		/// <summary>
		/// Captures IsResolved at subscription time and calls back only when that flag changes,
		/// then stores the new value, so repeated notices with the same state are ignored; a null
		/// reference yields no subscription.
		/// </summary>
		public static IDisposable CreateDeferredReferenceResolvedSubscription(IDeferredReference deferredReference, Action callback)
		{
			if(deferredReference != null)
			{
				bool wasResolved = deferredReference.IsResolved;
				return deferredReference.AddPropertyChangedHandler(
					_ =>
					{
						bool isResolved = deferredReference.IsResolved;
						if(wasResolved != isResolved)
						{
							callback();
							wasResolved = isResolved;
						}
					},
					nameof(IDeferredReference.IsResolved)
				);
			}

			return null;
		}

		/// <summary>
		/// Per-thread single-entry cache of the last variable model and its metadata, both held
		/// weakly; ThreadStatic fields start at their default on each thread.
		/// </summary>
		[ThreadStatic]
		static WeakReferenceKey<VariableModel> m_LastVm;
		[ThreadStatic]
		static WeakReference<Metadata> m_LastVmRes;

		[Export]
		[PropertyTargetHandlerExport("LibraryElementSource", typeof(VariableModel))]
		static IPropertyTargetHandler m_VariableModelToLibElHandler = new GenericPropertyTargetHandler<VariableModel>(
			model => model?.Variable,
			model => model?.Variable
		);

		[Export]
		[PropertyTargetHandlerExport("Metadata", typeof(VariableModel))]
		static IPropertyTargetHandler m_VariableModelHandler = new GenericDeferredPropertyTargetHandler<VariableModel>(
			model => {
				// The weak holder starts null on every thread and is created on first use in that
				// thread.
				if(m_LastVmRes == null)
				{
					m_LastVmRes = new WeakReference<Metadata>(null);
				}

				Metadata res = null;
				if(model != null)
				{
					// A hit needs both the same model and a metadata object that has not been
					// collected.
					if(m_LastVm.Equals(model) && m_LastVmRes.TryGetTarget(out res))
					{
						return res;
					}

					VariableModel parent = model.VariableModelParentOrSelf;
					// The read path uses TryGetExistingRef, unlike the write path which calls
					// GetRef; a model without a parent variable yields null.
					if(parent?.Variable != null && model.TryGetExistingRef(out VariableModelReference mref))
					{
						res = mref.GetMetadata();
						if(res != null)
						{
							m_LastVmRes.SetTarget(res);
							m_LastVm = RALROVO.Core.Extensions.WeakExtensions.AsWeakKey(model);
							return res;
						}
					}

					// On a miss the cache is cleared so a previous model's metadata cannot be
					// returned for this one.
					m_LastVm = default;
					m_LastVmRes.SetTarget(null);
				}

				return res;
			},
			model => {
				if(model != null)
				{
					VariableModel parent = model.VariableModelParentOrSelf;
					// Returns null when there is no parent variable; otherwise requests writable
					// metadata through GetRef.
					return (parent == null || parent.Variable == null) ? 
						null : model.GetRef().GetMetadataWritable();
				}

				return null;
			},
			(model, callback) => {
				if(model != null)
				{
					VariableModel parent = model.VariableModelParentOrSelf;
					return (parent == null || parent.Variable == null) ? 
						null : CreateDeferredReferenceResolvedSubscription(model.GetRef().GetMetadataRef(), callback);
				}

				return null;
			}
		);

		[Export]
		[PropertyTargetHandlerExport("Metadata", typeof(LibraryElement))]
		static IPropertyTargetHandler m_LibraryElementHandler = new GenericDeferredPropertyTargetHandler<LibraryElement>(
			element => {
				if(element != null)
				{
					// Global variables and elements whose furthest non-namespace parent is a
					// Program are addressed through a VariableModelReference built from the full
					// name, an empty string and the module name; all other elements use their own
					// library element reference.
					if(element.IsGlobVar() || (element.GetFurthestNonNamespaceParent() is Program))
					{
						return VariableModelReference
							.Create(element.FullNameIdentifier, string.Empty, element.GetModuleName())
							.GetMetadata();
					}
					else if(element.TryGetExistingRef(out LibraryElementReference eref))
					{
						return eref.GetMetadata();
					}
				}

				return null;
			},
			element => {
				if(element != null)
				{
					return (element.IsGlobVar() || (element.GetFurthestNonNamespaceParent() is Program)) ? 
						VariableModelReference.Create(element.FullNameIdentifier, string.Empty, element.GetModuleName())
							.GetMetadataWritable() :
						element.GetRef().GetMetadataWritable();
				}

				return null;
			},
			(element, callback) => {
				if(element != null)
				{
					IDeferredReference reference = null;
					if(element.IsGlobVar() || (element.GetFurthestNonNamespaceParent() is Program))
					{
						reference = VariableModelReference
							.Create(
								element.FullNameIdentifier,
								string.Empty,
								element.GetModuleName()
							)
							.GetMetadataRef();
					}
					else
					{
						reference = element.GetRef().GetMetadataRef();
					}

					return CreateDeferredReferenceResolvedSubscription(reference, callback);
				}

				return null;
			}
		);

		/// <summary>
		/// One handler instance is exported for both Program and FunctionBlockType targets, each
		/// handled as a LibraryElement.
		/// </summary>
		[Export]
		[PropertyTargetHandlerExport("Metadata", typeof(Program))]
		[PropertyTargetHandlerExport("Metadata", typeof(RALROVO.SharkPLC.Compiler.STLib.FunctionBlockType))]
		static IPropertyTargetHandler m_ProgOrFbTypeHandler = new GenericDeferredPropertyTargetHandler<LibraryElement>(
			element => {
				if((element != null) && element.TryGetExistingRef(out LibraryElementReference eref))
				{
					return eref.GetMetadata();
				}

				return null;
			},
			element => {
				if(element != null)
				{
					return element.GetRef().GetMetadataWritable();
				}

				return null;
			},
			(element, callback) => {
				if(element != null)
				{
					return CreateDeferredReferenceResolvedSubscription(element.GetRef().GetMetadataRef(), callback);
				}

				return null;
			}
		);

		[Export]
		[PropertyTargetHandlerExport("Metadata", typeof(ApplicationModel.Infrastructure.Document.Item), "codeunit")]
		static IPropertyTargetHandler m_CodeUnitItemHandler = new GenericDeferredPropertyTargetHandler<ApplicationModel.Infrastructure.Document.Item>(
			item => {
				if((item != null) && (item.TypeId == "codeunit"))
				{
					LibraryElementReference eref = ProjectModel.CodeUnitProperties.DeclarationReference.Get(item);
					if(eref != null)
					{
						return eref.GetMetadata();
					}
				}

				return null;
			},
			item => {
				if((item != null) && (item.TypeId == "codeunit"))
				{
					LibraryElementReference eref = ProjectModel.CodeUnitProperties.DeclarationReference.Get(item);
					if(eref != null)
					{
						return eref.GetMetadataWritable();
					}
				}

				return null;
			},
			(item, callback) => {
				if((item != null) && (item.TypeId == "codeunit"))
				{
					LibraryElementReference eref = ProjectModel.CodeUnitProperties.DeclarationReference.Get(item);
					if(eref != null)
					{
						return CreateDeferredReferenceResolvedSubscription(eref.GetMetadataRef(), callback);
					}
				}

				return null;
			}
		);
	}
}
