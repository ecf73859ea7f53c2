/*
 * Builds the configurations of an IConfigurationManager from serializable loader arguments when
 * the component is initialized. Initialize reuses a manager from the service locator or creates
 * one. When no arguments were given it falls back to one default configuration. For each
 * r_ConfigurationArguments entry it then declares the elements, creates the readers by reflection,
 * reads, attaches an optional writer and adds the result to the manager under its name. The nested
 * argument types are the XML-serialized shape of these settings, and their internal properties
 * fill in defaults for missing attributes, such as the reader type and the $(ConfigFilePath)
 * parameter.
 */
using System;
using System.Xml.Serialization;

using Dralevio.Common.Components;
using Dralevio.Common;
using Dralevio.Configuration;
using Dralevio.Configuration.Manager;
using Dralevio.Configuration.ReaderWriter;

namespace Dralevio.Common
{
   #region->Class k_ConfigurationManagerComponent
   [ComponentConfigurationType(typeof(k_ConfigurationManagerComponent.k_Arguments))]
   public class k_ConfigurationManagerComponent : k_Component<k_ConfigurationManagerComponent.k_Arguments>
   {
      #region Operations
      /// <summary>
      /// The base call runs first, so mk_Settings and mk_SvLocator as set there are what the loop
      /// below reads. Every configuration is fully read before it is handed to the manager.
      /// </summary>
      public override void Initialize(IServiceLocator ak_SvLocator, object ak_Arguments)
      {
         base.Initialize(ak_SvLocator, ak_Arguments);

         IConfigurationManager lk_ConfigManager;

         // A manager already known to the locator is reused. Otherwise a new
         // k_ConfigurationManager is created and passed to TryRegister, and that instance receives
         // the configurations below.
         if (!ak_SvLocator.TryFind(out lk_ConfigManager))
         {
            lk_ConfigManager = new k_ConfigurationManager();
            TryRegister(lk_ConfigManager);
         }

         IEnvironmentDescription lk_Env = ak_SvLocator.EnsureEnvironmentDescription();

         // Both a missing argument object and one without a Configurations array lead to the
         // default set. An empty array is not null, so it adds no configurations at all.
         if ((mk_Settings == null) || (mk_Settings.mk_Configurations == null))
         {
            mk_Settings = k_Arguments.CreateDefault(lk_Env, lk_ConfigManager.DefaultConfigurationName);
         }

         foreach (r_ConfigurationArguments lk_ConfigArgs in mk_Settings.mk_Configurations)
         {
            k_Configuration lk_Cfg = new k_Configuration();
            k_ConfigurationSource lk_Source = new k_ConfigurationSource();
            lk_Cfg.Source = lk_Source;

            if (lk_ConfigArgs.mk_Elements != null)
            {
               foreach (r_ElementArguments lk_Element in lk_ConfigArgs.mk_Elements)
               {
                  // Type.GetType is called with throwOnError true, so an unresolvable type name
                  // throws here and aborts Initialize rather than declaring an element with a null
                  // type.
                  lk_Cfg.AddElementDeclaration(lk_Element.ms_Path, Type.GetType(lk_Element.ms_TypeName, true));
               }
            }

            foreach (k_ReaderArguments lk_ReadArgs in lk_ConfigArgs.Readers)
            {
               Type lk_ReaderType = lk_ReadArgs.Type;
               // With ExpandParameters true, the text goes through ExpandPath, which resolves
               // %...% environment references and then $(...) variables. For example, the default
               // "$(ConfigFilePath)" becomes the application's configuration file path.
               String ls_ExpandedParameters = lk_ReadArgs.ExpandParameters ? lk_Env.ExpandPath(lk_ReadArgs.Parameters) : lk_ReadArgs.Parameters;
               Object[] lkp_ConstructorArgs = {ls_ExpandedParameters};
               // The reader type must have a public constructor that Activator can match to one
               // string argument. The cast throws if the created object is not an
               // IConfigurationElementReader.
               IConfigurationElementReader lk_Reader = (IConfigurationElementReader) Activator.CreateInstance(lk_ReaderType, lkp_ConstructorArgs);

               lk_Source.AddReader(lk_Reader, lk_ReadArgs.mb_Required, lk_ReadArgs.mi_Priority);
            }

            // All readers are registered before Read. The writer is attached only afterwards, so
            // it is not yet part of the source while the configuration is read.
            lk_Cfg.Read();

            if (lk_ConfigArgs.mk_Writer != null)
            {
               Type lk_WriterType = lk_ConfigArgs.mk_Writer.Type;
               String ls_ExpandedParameters = lk_ConfigArgs.mk_Writer.ExpandParameters ? lk_Env.ExpandPath(lk_ConfigArgs.mk_Writer.Parameters) : lk_ConfigArgs.mk_Writer.Parameters;
               Object[] lkp_ConstructorArgs = { ls_ExpandedParameters};
               IConfigurationElementWriter lk_Writer = (IConfigurationElementWriter) Activator.CreateInstance(lk_WriterType, lkp_ConstructorArgs);

               lk_Source.SetWriter(lk_Writer);
            }

            // Name falls back to "Default" when the entry has no Name attribute.
            lk_ConfigManager.AddConfiguration(lk_ConfigArgs.Name, lk_Cfg);
         }
      }

      public override void Dispose()
      {
         // The service registrations are removed before the references are cleared. A second
         // Initialize would need new arguments, because mk_Settings is set to null here.
         UnregisterServices(false);

         mk_Settings = null;
         mk_SvLocator = null;
      }
      #endregion

      #region -> Class k_ReaderArguments
      /// <summary>
      /// XML shape of one reader entry. By default a reader is required, has priority 0 and has its
      /// parameters expanded.
      /// </summary>
      public class k_ReaderArguments
      {
         private const bool DefaultExpandParameters = true;

         [XmlAttribute("Parameters")]
         public String ms_Parameters;         // Do not use "Params" !!!
         [XmlAttribute("Required")]
         public Boolean mb_Required = true;
         [XmlAttribute("Priority")]
         public Int32 mi_Priority = 0;
         [XmlAttribute("Type")]
         public String ms_TypeName;
         public Boolean mb_ExpandParameters = DefaultExpandParameters;

         [XmlAttribute("ExpandParameters")]
         public Boolean ExpandParameters
         {
            get
            {
               return mb_ExpandParameters;
            }
            set
            {
               mb_ExpandParameters = value;
            }
         }
         [XmlIgnore]
         internal Type Type
         {
            get
            {
               // Without a Type attribute the reader is a k_XmlUriConfigurationReader. A given
               // name must resolve, or the getter throws.
               return ms_TypeName == null ? typeof(k_XmlUriConfigurationReader) : Type.GetType(ms_TypeName, true);
            }
         }
         internal String Parameters
         {
            get
            {
               // The "$(ConfigFilePath)" default applies only when both Type and Parameters are
               // missing. A custom Type without Parameters yields null, and that null becomes the
               // constructor argument.
               return ms_Parameters ?? (ms_TypeName == null ? "$(ConfigFilePath)" : null);
            }
         }
      }
      #endregion
      #region -> Class k_WriterArguments
      /// <summary>
      /// XML shape of the optional writer entry. Its defaults mirror those of k_ReaderArguments.
      /// </summary>
      public class k_WriterArguments
      {
         private const bool DefaultExpandParameters = true;

         [XmlAttribute("Parameters")]
         public String ms_Parameters;         // Do not use "Params" !!!
         [XmlAttribute("Type")]
         public String ms_TypeName;
         public Boolean mb_ExpandParameters = DefaultExpandParameters;

         [XmlIgnore]
         internal Type Type
         {
            get
            {
               // Without a Type attribute the writer is a k_XmlFileConfigurationWriter.
               return ms_TypeName == null ? typeof(k_XmlFileConfigurationWriter) : Type.GetType(ms_TypeName, true);
            }
         }
         [XmlAttribute("ExpandParameters")]
         public Boolean ExpandParameters
         {
            get
            {
               return mb_ExpandParameters;
            }
            set
            {
               mb_ExpandParameters = value;
            }
         }
         internal String Parameters
         {
            get
            {
               return ms_Parameters ?? (ms_TypeName == null ? "$(ConfigFilePath)" : null);
            }
         }
      }
      #endregion
      #region -> struct r_ConfigurationArguments
      /// <summary>
      /// XML shape of one named configuration: element declarations, readers and an optional
      /// writer.
      /// </summary>
      public struct r_ConfigurationArguments
      {
         [XmlAttribute("Name")]
         public String ms_Name;
         [XmlArray("Elements")]
         [XmlArrayItem("Element")]
         public r_ElementArguments[] mk_Elements;
         [XmlArray("Readers")]
         [XmlArrayItem("Reader")]
         public k_ReaderArguments[] mk_Readers;
         [XmlElement("Writer")]
         public k_WriterArguments mk_Writer;

         /// <summary>
         /// A single array shared by every configuration entry that has no Readers element. Each
         /// such entry therefore gets one default reader of the configuration file.
         /// </summary>
         private static readonly k_ReaderArguments[] DefaultReaders = {new k_ReaderArguments()};
         [XmlIgnore]
         internal k_ReaderArguments[] Readers
         {
            get
            {
               return mk_Readers ?? DefaultReaders;
            }
         }
         [XmlIgnore]
         internal String Name
         {
            get
            {
               return ms_Name ?? "Default";
            }
         }
      }
      #endregion

      #region Class k_Arguments
      [XmlRoot("Arguments", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
      public class k_Arguments
      {
         #region Data Members
         [XmlArray("Configurations")]
         [XmlArrayItem("Configuration")]
         public r_ConfigurationArguments[] mk_Configurations;
         #endregion

         #region Operations
         /// <summary>
         /// Builds one configuration named as_ConfigName, with no element declarations. It has one
         /// default-type reader and one default-type writer, both pointed at the environment's
         /// application configuration file path.
         /// </summary>
         public static k_Arguments CreateDefault(IEnvironmentDescription ak_Environment, String as_ConfigName)
         {
            r_ConfigurationArguments lk_Config = new r_ConfigurationArguments();
            lk_Config.ms_Name = as_ConfigName;
            lk_Config.mk_Elements = new r_ElementArguments[0];

            lk_Config.mk_Readers = new k_ReaderArguments[1];
            lk_Config.mk_Readers[0] = new k_ReaderArguments();
            // The path is stored already resolved. Because ExpandParameters defaults to true,
            // Initialize still passes it through ExpandPath, which returns a path without "$(" as
            // it was given after environment expansion.
            lk_Config.mk_Readers[0].ms_Parameters = ak_Environment.AppConfigurationFilePath;

            lk_Config.mk_Writer = new k_WriterArguments();
            lk_Config.mk_Writer.ms_Parameters = ak_Environment.AppConfigurationFilePath;

            k_Arguments lk_Args = new k_Arguments();
            lk_Args.mk_Configurations = new r_ConfigurationArguments[1];
            lk_Args.mk_Configurations[0] = lk_Config;

            return lk_Args;
         }
         #endregion
      }
      #endregion
   }
   #endregion
}
