/*
 * Validates HMI text templates for a deploy platform at three stages and can attach a live memory
 * validator to an open template editor. For the data-model stage, the wrapper builds a TValidator
 * by reflection and copies that validator's collected results to an emitter. It then adds
 * per-entry gadget property checks. For the export-model stage, it runs device-level checks and
 * then per-entry gadget offset checks. For the export-files stage, it checks memory constraints
 * against the produced file. The terminal subclass keeps these checks and also compares the number
 * of registered connections with the target device's maximum connection count.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.HmiEditor;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.HmiEditor;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    /// <summary>
    /// Terminal variant: all wrapper checks, plus a connection-count limit taken from the target
    /// device's hardware capabilities.
    /// </summary>
    public class TerminalTextTemplateValidator<TValidator, TValidatorEntry>: TextTemplateMemoryValidatorWrapper<TValidator, TValidatorEntry> 
        where TValidator: TextTemplateMemoryValidatorInstanceBase<TValidatorEntry>  
        where TValidatorEntry: EntryMemoryRegistrationBase
    {
        public TerminalTextTemplateValidator(string[] whitelistedValidators = null, string[] blacklistedValidators = null) : base(whitelistedValidators, blacklistedValidators)
        {
        }
        
        public override void ValidateExportModel(BuildHmiTextTemplateBundleParameters parameters)
        {
            // Base checks run first, so device and gadget offset results are emitted before any
            // connection-count error; neither stops the other.
            base.ValidateExportModel(parameters);
            var platform = parameters.DeployPlatform;
            var capsKey = parameters.GetCapsKey(DeployPlatformsHmiEditor.LCDPlatform);
            
            var target = parameters.TargetDevice;
            
            // If the device does not state the capability, -1 is used, and then the connection
            // count is not limited.
            var maxconnections = TerminalProperties.HwCapabilities.Get(target)
                .TryGetValue<Int32>("capabilities.communication.maxconnectioncount", -1);
            
            var connections = parameters.GetRegisteredConnections();
            
            var fact = connections.Length;
            
            // Example: a capability of 4 with 5 registered connections emits an error naming the
            // device, 5 and 4. With -1 nothing is emitted. With 0, any connection at all is an
            // error.
            if(maxconnections >= 0 && fact > maxconnections)
            {
                parameters.EmitValidationResult(ValidationResult.CreateError(
                    SH.Format(HmiTemplateValidationErrors.TooManyTerminalConnections, 
                        target.GetName(),
                        fact, 
                        maxconnections
                    )
                ));
            }
        }
        
    }
    
    public class TextTemplateMemoryValidatorWrapper<TValidator, TValidatorEntry>: ITextTemplateValidator, IDeployPlatformValidator where TValidator: TextTemplateMemoryValidatorInstanceBase<TValidatorEntry>  
        where TValidatorEntry: EntryMemoryRegistrationBase
    {
        /// <summary>
        /// Category passed to the ValidationResultEmitter used on the editor validation path.
        /// </summary>
        const String LogCategory = "abc";
        String[] m_WhitelistedValidators;
        String[] m_BlacklistedValidators;
        
        /// <summary>
        /// Both arrays may be null; they are stored and exposed unchanged through the category
        /// properties.
        /// </summary>
        public TextTemplateMemoryValidatorWrapper(string[] whitelistedValidators = null, string[] blacklistedValidators = null)
        {
            this.m_WhitelistedValidators = whitelistedValidators;
            this.m_BlacklistedValidators = blacklistedValidators;
        }


        public string[] WhitelistedValidatorCategories
        {
            get { return this.m_WhitelistedValidators; }
        }

        public string[] BlacklistedValidatorCategories
        {
            get { return this.m_BlacklistedValidators; }
        }

        /// <summary>
        /// Only HmiTemplateEditorView editors get an attachment; any other editor gets null, so
        /// callers must handle a null return. The caps key is resolved through
        /// DeployPlatformsManager.Current for the LCD platform, and the platform supplies the
        /// memory caps key.
        /// </summary>
        public IDisposable AttachToEditor(
            IDeployPlatformSensitiveEditor editor, 
            Item targetDevice, 
            DeployPlatform platform,
            ObservableDictionary<String, ValidationResult> validationDictionary
        )
        { 
            if(editor is HmiTemplateEditorView view)
            {
                HmiTextTemplate tmp = ((editor as  HmiTemplateEditorView)).Template;
                var capsKey = DeployPlatformsManager.Current.GetCapsKey(platform, DeployPlatformsHmiEditor.LCDPlatform);
                
                return TextTemplateValidationHelpers.BuildMemoryValidatorAttachment(CreateValidator(tmp, targetDevice, capsKey, platform.MemoryCapsKey), validationDictionary);
            }
            
            return null;
        }
        
        /// <summary>
        /// TValidator must have a public constructor taking (HmiTextTemplate, Item, String, String)
        /// in that order, or Activator.CreateInstance throws at run time. Exceptions thrown inside
        /// that constructor arrive wrapped in a TargetInvocationException. Because the base
        /// constructor registers the template's root entry, a null template fails here.
        /// </summary>
        public TValidator CreateValidator(
             HmiTextTemplate template,  
             Item targetDevice,
             String capsKey,
             String memoryCapsKey
        )
        {
            return (TValidator) Activator.CreateInstance(
                typeof(TValidator), 
                template, 
                targetDevice, 
                capsKey, 
                memoryCapsKey
            ); 
        }

        /// <summary>
        /// Editor path: clears the template's old errors and warnings before revalidating, so
        /// results from earlier runs do not linger. Results go to an emitter bound to the device
        /// and the template's parent item. Editors that are not template views are ignored.
        /// </summary>
        void IDeployPlatformValidator.ValidateDataModel(IDeployPlatformSensitiveEditor editor, DeployPlatformRegistration platform, Item targetDevice)
        {
            if(editor is HmiTemplateEditorView view)
            {
                HmiTextTemplate tmp = ((editor as  HmiTemplateEditorView)).Template;
                tmp.ClearErrorsAndWarnings();
                var ido = new ValidationResultEmitter(targetDevice, tmp.ParentItem, LogCategory);
                
                this.ValidateDataModelInternal(tmp, platform, targetDevice, ido);
            }
        }
        
        /// <summary>
        /// Build path: the bundle parameters act as the result emitter themselves.
        /// </summary>
        void ITextTemplateValidator.ValidateDataModel(BuildHmiTextTemplateBundleParameters parameters)
        {
            var platform = parameters.DeployPlatform;
            var template = parameters.TargetTemplate;
            var targetDevice = parameters.TargetDevice;
            
            this.ValidateDataModelInternal(template, platform, targetDevice, parameters);
        }

        protected virtual void ValidateDataModelInternal(
            HmiTextTemplate template, 
            DeployPlatformRegistration platform, 
            Item targetDevice,
            IValidationResultEmitter output
        )
        {   
            // The caps key is computed before the null check, so platform and platform.Platform
            // must be non-null even when the template is null.
            var capsKey = DeployPlatformsManager.Current.GetCapsKey(platform.Platform, DeployPlatformsHmiEditor.LCDPlatform);
           
            // A null template emits nothing; building a validator would dereference it.
            if(template == null)
                return;

            // The validator is a short-lived snapshot. Its results are gathered during
            // construction (Init and root registration) and copied out before it is disposed.
            using(var validator = this.CreateValidator(
                template, 
                targetDevice, 
                capsKey, 
                platform.Platform.MemoryCapsKey
            ))
            {
                foreach(var kvp in validator.ValidationResults)
                {
                output.EmitValidationResult(kvp.Value);
                }
            }
            

            var _children = template.FlatChildren;
            // The cast in foreach throws InvalidCastException if FlatChildren yields anything that
            // is not an HmiTextMenuEntry. Each gadget is checked at Error level against the
            // default validator group. Each result tuple's second item is passed before the entry
            // and its first item after it.
            foreach(HmiTextMenuEntry entry in _children)
            {
                var validationResults = entry.Gadget.CommonPropertyValidation(
                    platform, 
                    targetDevice, 
                    ValidationResult.Levels.Error,
                    "RALROVO.SharkPLC.IDE.Definitions.Validation.DefaultValidatorGroup");
                   
                foreach(var result in validationResults)
                {
                    TextTemplateValidationHelpers.EmitEntryValidationResult(output, result.Item2, entry, result.Item1);
                }
            }
        }
        
        /// <summary>
        /// Device results come from the device's hardware capabilities and the platform. Per-entry
        /// offset checks then resolve gadget variables lazily through parameters.GetGadgetVariables
        /// for each property the helper asks about.
        /// </summary>
        public virtual void ValidateExportModel(BuildHmiTextTemplateBundleParameters parameters)
        {
            var platform = parameters.DeployPlatform;
            var template = parameters.TargetTemplate;
            var targetDevice = parameters.TargetDevice;
            var targetDeviceCaps = TerminalProperties.HwCapabilities.Get(targetDevice);
            
            var deviceResults =  TextTemplateValidationHelpers.CommonTextTemplateValidation(
                targetDevice, 
                targetDeviceCaps,
                platform
            );
            
            foreach(var deviceValidation in deviceResults)
            {
                parameters.EmitValidationResult(deviceValidation);
            }
            
            var _children = template.FlatChildren;
            
            foreach(HmiTextMenuEntry entry in _children)
            {
                var gadget = entry.Gadget;
                
                // The lambda captures the gadget of the current iteration, so each lookup resolves
                // against the entry being checked.
                var offsetValidations = TextTemplateValidationHelpers
                    .GadgetOffsetDataValidation(
                        gadget, 
                        (prop) => parameters.GetGadgetVariables(gadget, prop), 
                        targetDevice, 
                        platform
                    );
                
                foreach(var offsetValidation in offsetValidations)
                {
                    TextTemplateValidationHelpers.EmitEntryValidationResult(parameters, offsetValidation.Item2, entry, offsetValidation.Item1);
                }
            }
        }
        
        /// <summary>
        /// Skipped entirely when the build produced no result file. Otherwise memory constraints
        /// are checked using the file's directory as the input root and the file's full path as the
        /// single output.
        /// </summary>
        public virtual void ValidateExportFiles(BuildHmiTextTemplateBundleParameters parameters)
        {
            var file = parameters.ResultFile;
            
            if(file != null)
            {
                var target = parameters.TargetDevice;
                var platformCapskey = parameters.GetCapsKey(DeployPlatformsHmiEditor.LCDPlatform);
                var memoryCapskey = parameters.DeployPlatform.Platform.MemoryCapsKey;
                
                var input = file.Directory.FullName;
                var output = file.FullName;
            
                foreach(var validation in HmiTemplateValidationHelpers.ValidateMemoryConstraintsForExport(
                    target,
                    GT._("HMI Export statistics"),
                    platformCapskey,
                    memoryCapskey,
                    input,
                    new String[] { output },
                    false
                ))
                {
                    parameters.EmitValidationResult(validation);
                }
            }
        }
    }
}
