/*
 * Keeps an HMI "in use" flag in step with whatever a deferred reference currently resolves to, for
 * both library elements and variable models. The generic base caches the last resolved target and
 * forwards the reference's property-change notifications to an abstract hook. Each subclass reacts
 * only to an "Element" change by running UpdateValue inside a transaction. UpdateValue clears the
 * flag on the target it left and sets it from GetIsUsed on the one it now points to. Flag writes
 * are posted to the UI context, while GetIsUsed and the invalidation run on the calling thread.
 */
using System;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    abstract public partial class HmiUsedHelper<TRefer, TTarget> : HmiUsedHelper
        where TRefer : IDeferredReference
        where TTarget : class
    {
        /// <summary>
        /// Holds the last target seen by UpdateValue; comparing against it is how a retarget is
        /// detected, and Target reports it rather than re-resolving the reference.
        /// </summary>
        protected TTarget m_TargetCache = null;
        protected TRefer m_Reference;

        public override object Target => m_TargetCache;

        protected abstract void OnReferencePropertyChanged(TRefer refer, string propertyName);

        /// <summary>
        /// The sender argument is ignored: the hook always receives the stored m_Reference, so this
        /// one handler serves whatever object raised the event.
        /// </summary>
        protected void PropertyChangedCallback(object target, System.ComponentModel.PropertyChangedEventArgs args)
        {
            OnReferencePropertyChanged(m_Reference, args.PropertyName);
        }
    }

    public class HmiUsedLibraryElementHelper : HmiUsedHelper<LibraryElementReference, LibraryElement>
    {
        public HmiUsedLibraryElementHelper(LibraryElementReference refer, LibraryElement target = null) : base(refer, target) { }

        protected override void OnReferencePropertyChanged(LibraryElementReference refer, string propertyName)
        {
            if(propertyName.Equals("Element"))
            {
                // When no transaction can be obtained, the change is dropped here, and the cache
                // keeps the old target until UpdateValue runs again.
                if(TryRunTransaction(out IDisposable disposable))
                {
                    using(disposable)
                    {
                        UpdateValue();
                    }
                }
            }
        }

        protected override void UpdateValue()
        {
            LibraryElement oldTarget = m_TargetCache;
            LibraryElement currentTarget = m_Reference.Element;

            // This is a reference comparison; re-resolving to the same object skips the release
            // step but still refreshes that object's flag below.
            if(currentTarget != oldTarget)
            {
                // The cache is replaced before the old target is invalidated, so anything reading
                // Target during InvalidateHmiUsed already sees the new target.
                m_TargetCache = currentTarget;

                if(oldTarget != null)
                {
                    UIContextHelpers.InvokeOrPost(() => HmiTemporaryProperties.HmiUsed.Set(oldTarget, false));
                    HmiTemplateManager.Current.InvalidateHmiUsed(this, oldTarget);
                }
            }

            if(currentTarget != null)
            {
                // Computed now, before posting, so the UI callback writes the value as of this
                // call even if it runs later.
                bool isUsed = GetIsUsed();
                UIContextHelpers.InvokeOrPost(() =>
                {
                    HmiTemporaryProperties.HmiUsed.Set(currentTarget, isUsed);
                    HmiTemporaryProperties.HmiUsed.Refresh(currentTarget);
                });
            }
        }
    }

    public class HmiUsedVariableModelHelper : HmiUsedHelper<VariableModelReference, VariableModel>
    {
        public HmiUsedVariableModelHelper(VariableModelReference refer, VariableModel target = null) : base(refer, target) { }

        protected override void OnReferencePropertyChanged(VariableModelReference refer, string propertyName)
        {
            if(propertyName.Equals("Element"))
            {
                if(TryRunTransaction(out IDisposable disposable))
                {
                    using(disposable)
                    {
                        UpdateValue();
                    }
                }
            }
        }

        protected override void UpdateValue()
        {
            VariableModel oldTarget = m_TargetCache;
            VariableModel currentTarget = m_Reference.Element;

            if(currentTarget != oldTarget)
            {
                m_TargetCache = currentTarget;

                if(oldTarget != null)
                {
                    UIContextHelpers.InvokeOrPost(() => HmiTemporaryProperties.HmiUsed.Set(oldTarget, false));
                    HmiTemplateManager.Current.InvalidateHmiUsed(this, oldTarget);
                }
            }


            if(currentTarget != null)
            {
                // Same order as the library element helper: evaluate on this thread, then Set
                // followed by Refresh inside a single posted callback.
                bool isUsed = GetIsUsed();
                UIContextHelpers.InvokeOrPost(() =>
                {
                    HmiTemporaryProperties.HmiUsed.Set(currentTarget, isUsed);
                    HmiTemporaryProperties.HmiUsed.Refresh(currentTarget);
                });
            }
        }
    }
}
