/*
 * Builds the LCD menu section of a deployed controller image from an editor-produced menu XML
 * file. SetupLcdMenu runs as a deploy task. It does nothing once the project has errors, and it
 * continues only when the controller has a character display and "lcd" is enabled among the deploy
 * platforms. It then locates the menu file and hands it to ProcessLcdMenuFile. ProcessLcdMenuFile
 * rewrites the document in place in several passes: it adds the root version and display
 * parameters, strips editor-only nodes and adds child counts. It then renames display items by
 * type, resolves variable offsets against the controller's parsed VM image, encodes ST types as
 * numbers, converts TPG offset attributes to elements and checks them. Finally it stores the
 * resulting XML on param.Image. Most problems are reported through DeployTask.EmitError together
 * with param.ContainsError, so processing continues; thrown exceptions end up in SetupLcdMenu's
 * catch, which reports them the same way.
 */
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Presentation;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiEditor.Definitions.SolutionModel;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ImageParser;
using System;
using System.Linq;
using System.Xml;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class SetupImageLcdEditor
    {

        /// <summary>
        /// Passing an empty prefix and namespace yields a plain unqualified attribute such as
        /// count="3".
        /// </summary>
        static private XmlAttribute CreateAttribute(XmlDocument xmlDoc, string prefix, string localName, string namespaceURI, string value)
        {
            XmlAttribute attr = xmlDoc.CreateAttribute(prefix, localName, namespaceURI);
            if (attr != null) attr.Value = value;
            return attr;
        }

        /// <summary>
        /// Turns an attribute into a child element carrying the same text, appended after the
        /// existing children, then drops the attribute. For example esghmi:weekOff="12" becomes
        /// &lt;weekOff&gt;12&lt;/weekOff&gt; in the menu namespace. An absent attribute is a no-op.
        /// The lookup matches the qualified name, prefix included.
        /// </summary>
        static private void MoveAttributeToNode(XmlDocument xmlDoc, XmlNode newNode, string attribute, string destinatioNodeName, string destinationNodeNs)
        {
            if(newNode.Attributes[attribute]!=null)
            {
                XmlNode node = xmlDoc.CreateElement(destinatioNodeName, destinationNodeNs);
                node.InnerText = newNode.Attributes[attribute].Value;
                newNode.AppendChild(node);
                newNode.Attributes.Remove(newNode.Attributes[attribute]);
            }
        }

        /// <summary>
        /// The passes run in a fixed order: counts are added before display items are replaced, and
        /// attribute-to-element moves happen before the TPG check, which reads those elements.
        /// </summary>
        static private void ProcessLcdMenuFile(DeployTaskParameters param, LcdParameters lcdParams, string path)
        {
            XmlDocument lcdmenu = new XmlDocument();
            // With no resolver, loading fetches no external DTDs or entities.
            lcdmenu.XmlResolver = null;

            // A missing or malformed file throws here, and SetupLcdMenu reports that as an error.
            lcdmenu.Load(path);

            var namespaceMgr = new XmlNamespaceManager(lcdmenu.NameTable);

            // Every XPath below uses the x prefix, so only elements in this namespace are matched.
            namespaceMgr.AddNamespace("x", "http://lcdmenu.example/xml/lcd");

            // If the root is not lcd-splc-menu in this namespace, the version and parameters are
            // skipped but the later passes still run.
            XmlNode attr = lcdmenu.SelectSingleNode("/x:lcd-splc-menu", namespaceMgr);

            if (attr != null)
            {
                // Append replaces an existing attribute of the same name, so a file that already
                // has a version ends up with version="1".
                attr.Attributes.Append(CreateAttribute(lcdmenu,"","version", "", "1"));

                XmlNode newNode = lcdmenu.CreateElement("backlightDelay", "http://lcdmenu.example/xml/lcd");
                // The delay is written in seconds, so 90 s becomes "90".
                newNode.AppendChild(lcdmenu.CreateTextNode(LcdParameters.BacklightDelay.Get(lcdParams).TotalSeconds.ToString()));

                XmlNode nn2 = lcdmenu.CreateElement("scrollSpeed", "http://lcdmenu.example/xml/lcd");
                nn2.AppendChild(lcdmenu.CreateTextNode(LcdParameters.ScrollSpeed.Get(lcdParams).ToString()));

                // Together with the next line this makes backlightDelay the root's first child and
                // scrollSpeed its second.
                attr.InsertBefore(newNode, attr.FirstChild);
                attr.InsertAfter(nn2, newNode);
            }

            // SelectSingleNode removes only the first match anywhere in the document; the same
            // holds for alvoTixVariables below.
            attr = lcdmenu.SelectSingleNode("//x:projectProperties", namespaceMgr);
            if (attr != null) attr.ParentNode.RemoveChild(attr);

            attr = lcdmenu.SelectSingleNode("//x:alvoTixVariables", namespaceMgr);
            if (attr != null) attr.ParentNode.RemoveChild(attr);

            // Containers lacking a count attribute get one equal to their child node count; for
            // example a menu with three children gets count="3". Existing counts are kept as they
            // are.
            var attrlist = lcdmenu.SelectNodes(("//x:subItems|//x:menu|//x:valueStateMappings"), namespaceMgr);
            if(attrlist!=null)
            {
                foreach(XmlNode n in attrlist)
                {
                    if(n.Attributes["count"]==null)
                    {
                        XmlAttribute ca = CreateAttribute(lcdmenu, "", "count", "", XmlConvert.ToString(n.ChildNodes.Count));
                        n.Attributes.Append(ca);
                    }
                }
            }

            // Variable offsets below are computed against this parsed image of the controller's
            // compiled program.
            var parsedProgramImage = CompilationProperties.ParsedVmImageProperty.Get(param.Controller);

            attrlist = lcdmenu.SelectNodes(("//x:displayItem"), namespaceMgr);
            if (attrlist != null)
            {
                foreach (XmlNode n in attrlist)
                {
                    XmlNode replacement = null;
                    // Only display items carrying esghmi:mType are rewritten; the others keep
                    // their name, and since replacement stays null the rest of the loop body skips
                    // them.
                    if (n.Attributes["esghmi:mType"] != null)
                    {
                        var lcdmenuXmlDoc = n.OwnerDocument;

                        string mType = n.Attributes["esghmi:mType"].Value;
                        var t = mType.ToLowerInvariant();
                        // TPG items take their element name from the scheduler ST type instead of
                        // mType; for example boolTpg with stType T18_real_scheduler becomes
                        // tpgReal.
                        if (t == "booltpg" || t == "inttpg" || t == "doubletpg")
                        {
                            var tpgtype = n.Attributes["esghmi:stType"].Value.ToLowerInvariant();
                            switch (tpgtype)
                            {
                                case "t17_boolean_scheduler":
                                case "t17_boolean_scheduler_base":
                                    mType = "tpgEnum";
                                    if (tpgtype == "t17_boolean_scheduler" || tpgtype == "t17_boolean_scheduler_base") 
                                    {
                                        // The boolean scheduler's trueText/falseText children
                                        // become a two-entry valueStateMappings, value 0 mapping
                                        // to the false text and value 1 to the true text. Missing
                                        // texts default to "Off" and "On", so with only trueText
                                        // "Open" the result is 0→Off and 1→Open.
                                        XmlNode txt = n.SelectSingleNode(".//x:trueText", namespaceMgr);
                                        string trueStr = (txt!=null)?txt.InnerText:"On";
                                        if(txt!=null) n.RemoveChild(txt);
                                        txt = n.SelectSingleNode(".//x:falseText", namespaceMgr);
                                        string falseStr = (txt!=null)?txt.InnerText:"Off";
                                        if(txt!=null) n.RemoveChild(txt);

                                        XmlNode mapping = lcdmenuXmlDoc.CreateElement("valueStateMappings", "http://lcdmenu.example/xml/lcd");
                                        mapping.Attributes.Append(CreateAttribute(lcdmenu, "", "count", "", "2"));

                                        txt = lcdmenuXmlDoc.CreateElement("mapping", "http://lcdmenu.example/xml/lcd");
                                        txt.Attributes.Append(CreateAttribute(lcdmenu, "", "value", "", "0"));
                                        txt.Attributes.Append(CreateAttribute(lcdmenu, "", "text", "", falseStr));
                                        mapping.AppendChild(txt);

                                        txt = lcdmenuXmlDoc.CreateElement("mapping", "http://lcdmenu.example/xml/lcd");
                                        txt.Attributes.Append(CreateAttribute(lcdmenu, "", "value", "", "1"));
                                        txt.Attributes.Append(CreateAttribute(lcdmenu, "", "text", "", trueStr));
                                        mapping.AppendChild(txt);

                                       n.AppendChild(mapping); 
                                    }
                                    break;
                                case "t19_int_scheduler":
                                case "t19_int_scheduler_base":
                                    mType = "tpgEnum";
                                    if (tpgtype == "t19_int_scheduler" || tpgtype == "t19_int_scheduler_base")
                                    {
                                        // An integer scheduler must bring its own state mapping:
                                        // an existing but empty valueStateMappings is reported,
                                        // while a missing one raises nothing here.
                                        XmlNode mapping = n.SelectSingleNode(".//x:valueStateMappings", namespaceMgr);
                                        if (mapping != null && mapping.ChildNodes.Count == 0)
                                        {
                                            DeployTask.EmitError(param.Controller, new[] { param.Controller }, GT._("Undefined state mapping for an Integer TPG item"));
                                            param.ContainsError = true;
                                        }
                                    }
                                    break;
                                case "t18_real_scheduler":
                                case "t18_real_scheduler_base":
                                    mType = "tpgReal";
                                    break;
                                default:
                                    // An unrecognized scheduler type aborts the whole file; the
                                    // caller's catch reports the message and no menu section is
                                    // stored.
                                    throw new Exception(SH.Format(GT._("Unknown TPG type {0}"), tpgtype));
                            }
                        }
                        // The new element takes the possibly rewritten mType as its name, in the
                        // menu namespace.
                        replacement = lcdmenuXmlDoc.CreateElement(mType, "http://lcdmenu.example/xml/lcd");

                        while (n.HasChildNodes) replacement.AppendChild(n.FirstChild);
                        // Appending a node or attribute detaches it from n, so both loops drain n
                        // and terminate once it is empty.
                        var attributes = n.Attributes;
                        while (attributes.Count > 0) replacement.Attributes.Append(attributes[0]);

                        // Inserting before and then removing puts the replacement exactly where n
                        // was among its siblings.
                        n.ParentNode.InsertBefore(replacement, n);
                        n.ParentNode.RemoveChild(n);

                        replacement.Attributes.RemoveNamedItem("esghmi:mType");
                    }

                    if(replacement!=null)
                    {
                        // Both ids are captured before they may be removed below, and error
                        // messages later use them; a missing id gives "".
                        string cId = replacement.Attributes["esgid:cId"] != null ? replacement.Attributes["esgid:cId"].Value : "";
                        string sId = replacement.Attributes["esgid:sId"] != null ? replacement.Attributes["esgid:sId"].Value : "";
                        // Only items bound to a variable through sharkVarId get the time-function
                        // warning and the offset resolution, and lose their esgid attributes.
                        if (replacement.Attributes["esghmi:sharkVarId"] != null)
                        {
                            

                            foreach (XmlNode cn in replacement.ChildNodes)
                            {
                                // A timeFunction child whose text is "true" in any letter case
                                // triggers a warning only; deployment continues.
                                if (cn.Name.ToLowerInvariant() == "timefunction" && cn.InnerText != null && string.Equals(cn.InnerText, "true", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    DeployTask.EmitWarning(param.Controller, new[] { param.Controller }, SH.Format(GT._("Time function for variable {0} is not available"), replacement.Attributes["esgid:sId"].Value));
                                }
                            }


                            string varname = replacement.Attributes["esghmi:sharkVarId"].Value;
                            if (replacement.Attributes["esghmi:offset"] != null)
                            {
                                // An unparsable name and an unknown identifier both end in the
                                // "does not exists" error.
                                var varmodel = IdentifierHelpers.TryParse(varname, out var varIdentifier) ? VariableManager.Current.Get(varIdentifier) : null;

                                if (varmodel != null)
                                {
                                    // Each segment of sId is wrapped in $ and the variable's own
                                    // name length is then cut off. For example varname
                                    // $Main$.$motor$ (14 characters) and sId Main.motor.speed give
                                    // $Main$.$motor$.$speed$, leaving ".$speed$" as the path
                                    // inside the variable.
                                    var parts = sId.Split('.');
                                    for (int i = 0; i < parts.Length; i++)
                                    {
                                        parts[i] = $"${parts[i]}$";

                                    }
                                    var varPath = String.Join(".", parts).Substring(varname.Length);

                                    // The image variable is matched by the full name of the
                                    // variable's top-level parent, so the offset computed from
                                    // base 0 is relative to that root variable.
                                    var varsect = parsedProgramImage.Variables.Where(v => v.GetFullNameIdentifier().Equals(varmodel.VariableParentOrSelf.FullNameIdentifier)).FirstOrDefault();


                                    if (varsect != null)
                                    {
                                        uint size = 0;
                                        uint offset = 0;
                                        // The computed offset and size overwrite the editor's
                                        // values; a size of 0 is caught by the check further down.
                                        offset=Image.CalculateOffsetByPath(varPath, varsect.Type, 0, out size);

                                        replacement.Attributes["esghmi:offset"].Value = XmlConvert.ToString(offset);
                                        replacement.Attributes["esghmi:size"].Value = XmlConvert.ToString(size);
                                    }
                                    else
                                    {
                                        DeployTask.EmitError(param.Controller, new[] { param.Controller }, SH.Format(GT._("Variable {0} used in LCD had been optimized out"), replacement.Attributes["esgid:sId"].Value));
                                        param.ContainsError = true;
                                    }
                                }
                                else
                                {
                                    DeployTask.EmitError(param.Controller, new[] { param.Controller }, SH.Format(GT._("Variable {0} used in LCD does not exists"), replacement.Attributes["esgid:sId"].Value));
                                    param.ContainsError = true;
                                }
                            }

                            // The esgid attributes are editor-only and are dropped after use.
                            if (replacement.Attributes["esgid:sId"] != null) replacement.Attributes.Remove(replacement.Attributes["esgid:sId"]);
                            if (replacement.Attributes["esgid:cId"] != null) replacement.Attributes.Remove(replacement.Attributes["esgid:cId"]);
                        }

                        // Known ST type names, in any case, are replaced by their numeric code in
                        // this table; for example DINT or sint32 becomes "6". Values outside the
                        // table, such as the scheduler names, are left unchanged.
                        if (replacement.Attributes["esghmi:stType"] != null)
                        {
                            switch (replacement.Attributes["esghmi:stType"].Value.ToLowerInvariant())
                            {
                                case "null": replacement.Attributes["esghmi:stType"].Value = XmlConvert.ToString(0); break;
                                case "bool": 
                                case "usint":
                                case "uint8": replacement.Attributes["esghmi:stType"].Value = XmlConvert.ToString(1); break;
                                case "sint":
                                case "sint8": replacement.Attributes["esghmi:stType"].Value = XmlConvert.ToString(2); break;
                                case "uint":
                                case "uint16": replacement.Attributes["esghmi:stType"].Value = XmlConvert.ToString(3); break;
                                case "int":
                                case "sint16": replacement.Attributes["esghmi:stType"].Value = XmlConvert.ToString(4); break;
                                case "udint":
                                case "uint32": replacement.Attributes["esghmi:stType"].Value = XmlConvert.ToString(5); break;
                                case "dint":
                                case "sint32": replacement.Attributes["esghmi:stType"].Value = XmlConvert.ToString(6); break;
                                case "ulint":
                                case "uint64": replacement.Attributes["esghmi:stType"].Value = XmlConvert.ToString(7); break;
                                case "lint":
                                case "sint64": replacement.Attributes["esghmi:stType"].Value = XmlConvert.ToString(8); break;
                                case "real":
                                case "float32": replacement.Attributes["esghmi:stType"].Value = XmlConvert.ToString(9); break;
                                case "double":
                                case "float64": replacement.Attributes["esghmi:stType"].Value = XmlConvert.ToString(10); break;
                                case "addr": replacement.Attributes["esghmi:stType"].Value = XmlConvert.ToString(11); break;
                            }

                            // Only an empty stType is reported, because unknown non-empty values
                            // pass through the switch untouched.
                            if(replacement.Attributes["esghmi:stType"].Value=="")
                            {
                                DeployTask.EmitError(param.Controller, new Item[] { }, SH.Format(GT._("Menu item {0}/{1} has unknown ST type (probably wrongly generated menu file)"), cId, sId));
                                param.ContainsError = true;
                            }
                        }
                        // This runs after offset resolution, so it catches a zero size whether it
                        // came from the file or from CalculateOffsetByPath.
                        if(replacement.Attributes["esghmi:size"]!=null && replacement.Attributes["esghmi:size"].Value=="0")
                        {
                            DeployTask.EmitError(param.Controller, new Item[] { }, SH.Format(GT._("Menu item {0}/{1} has zero variable size (probably wrongly generated menu file)"), cId, sId));
                            param.ContainsError = true;
                        }

                        // The five elements are appended in this order, which puts excOff before
                        // excSize among the children; the TPG check below relies on that order to
                        // set excOffSeen first.
                        MoveAttributeToNode(lcdmenu, replacement, "esghmi:weekOff", "weekOff", "http://lcdmenu.example/xml/lcd");
                        MoveAttributeToNode(lcdmenu, replacement, "esghmi:weekSize", "weekSize", "http://lcdmenu.example/xml/lcd");
                        MoveAttributeToNode(lcdmenu, replacement, "esghmi:excOff", "excOff", "http://lcdmenu.example/xml/lcd");
                        MoveAttributeToNode(lcdmenu, replacement, "esghmi:excSize", "excSize", "http://lcdmenu.example/xml/lcd");
                        MoveAttributeToNode(lcdmenu, replacement, "esghmi:outOff", "outOff", "http://lcdmenu.example/xml/lcd");
                        {
                            // Checks the TPG offsets in child order. A weekOff, weekSize or outOff
                            // that is empty or "0" fails, and excSize must be nonzero exactly when
                            // excOff was nonzero. Thus excOff 8 with excSize 0 fails, excOff 0
                            // with excSize 4 fails, and both 0 or both nonzero pass. Missing
                            // elements are not checked.
                            var mtl = replacement.Name.ToLowerInvariant() ;
                            if(mtl=="tpgenum" || mtl=="tpgreal")
                            {
                                bool emit = false;
                                bool excOffSeen = false;
                                foreach(XmlNode tn in replacement.ChildNodes)
                                {
                                    switch(tn.Name.ToLowerInvariant())
                                    {
                                        case "weekoff":
                                        case "weeksize":
                                        case "outoff":
                                            emit = tn.InnerText == "" || tn.InnerText == "0";
                                            break;
                                        case "excoff":
                                            if(tn.InnerText!= "" && tn.InnerText != "0")
                                                excOffSeen = true;
                                            break;
                                        case "excsize":
                                            if (tn.InnerText == "" || tn.InnerText == "0")
                                            {
                                                if(excOffSeen) emit = true;
                                            }
                                            else if(!excOffSeen) emit = true;
                                            break;
                                    }
                                    // The loop stops at the first failure so that a later valid
                                    // element cannot reset emit.
                                    if (emit) break;
                                }

                                if (emit)
                                {
                                    DeployTask.EmitError(param.Controller, new Item[] { }, SH.Format(GT._("Menu item {0}/{1} has wrongly generated offsets for TPG (probably wrongly generated menu file)"), cId, sId));
                                    param.ContainsError = true;
                                }


                            }
                        }
                    }


                }
            }

            // The whole rewritten document becomes the image's LCD menu section with version 1. It
            // is stored even when errors were flagged, but not after an exception.
            param.Image.LcdMenuSection = new LcdMenuSection(param.Image, 1, lcdmenu.OuterXml);
        }



        /// <summary>
        /// Deploy task entry point; the attribute registers it under the SetupImage task name and
        /// lists PrepareHmi and RecompileCode alongside it.
        /// </summary>
        [Task(
         "RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage",
         true,
         "RALROVO.SharkPLC.IDE.Definitions.DeployTask.PrepareHmi",
         "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode"
     )]
        static private void SetupLcdMenu(DeployTaskParameters param)
        {
            // A project already flagged with errors is not processed, and the completion status
            // below is not set either.
            if (param.ContainsError) return;//do not deploy errorred project

            // Both gates must hold: a nonzero character display capability (default 0) and an
            // "lcd" entry that is true among the deploy platforms (default false).
            if (TerminalProperties.HwCapabilities.Get(param.Controller).TryGetValue("capabilities.hmi.chardisplay.available", 0) != 0 && param.DeployPlatforms.TryGetValue("lcd", false))
            {

                DeployTask.EmitTrace(param.Controller, GT._("LCD menu setup..."));
                // When a text menu definition path is set, the LCD menu file is not processed at
                // all by this task.
                string lcdMenuTextDefinitionFile = TextMenuProperties.DefinitionPath.Get(param.Controller);

                if (lcdMenuTextDefinitionFile == null || lcdMenuTextDefinitionFile == "")
                {
                    var lcdParams = ControllerPropertiesLcdEditor.LcdParams.Get(param.Controller);
                    var lcdMenuPath = LcdParameters.LcdMenuPath.Get(lcdParams);
                    try
                    {
                        // An empty menu path means there is no LCD menu; nothing is processed and
                        // no error is raised.
                        if (lcdMenuPath != null && lcdMenuPath != "")
                        {
                            //it should be relative
                            string cfpath = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(param.Controller);
                            // The stored path is tried first relative to the controller's
                            // definition directory. For example C:\proj\ctrl with menus\a.lcdmenu
                            // gives C:\proj\ctrl\menus\a.lcdmenu. An absolute path stored by the
                            // property grid's fallback fails this test and is found by the second
                            // check.
                            string relLcdMenuPath = cfpath + System.IO.Path.DirectorySeparatorChar + lcdMenuPath;

                            if (System.IO.File.Exists(relLcdMenuPath))
                            {
                                ProcessLcdMenuFile(param, lcdParams, relLcdMenuPath);
                            }
                            else if (System.IO.File.Exists(lcdMenuPath))
                            {
                                ProcessLcdMenuFile(param, lcdParams, lcdMenuPath);
                            }
                            else
                            {
                                // The path is passed as a format argument for the {0} placeholder.
                                DeployTask.EmitError(param.Controller, null, GT._("LCD menu file '{0}' not found"), lcdMenuPath);
                                param.ContainsError = true;
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        // Any exception from loading or processing the file, such as malformed XML
                        // or an unknown TPG type, becomes a deploy error carrying its message.
                        DeployTask.EmitError(param.Controller, new Item[] { }, ex.Message);
                        param.ContainsError = true;
                    }

                }
            }

            // Every path that passed the initial error check reports completion, including the
            // ones where nothing was processed.
            TaskInstance.Current.CompletionStatus = 100.0;

        }


    }
}
