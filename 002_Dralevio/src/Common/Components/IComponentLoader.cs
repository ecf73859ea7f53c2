/*
 * Loads component and set definitions from XML given as an element, a stream, a reader, a file
 * path or an assembly resource. Named sets hold component ids and other set ids. Either a whole
 * set or a single component can be activated, and the active set id and its components can be read
 * afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;

using Dralevio.Common;



namespace Dralevio.Common.Components
{
public interface IComponentLoader
{

string ActiveSetId { get; }

IComponent[] ActiveComponents { get; }

IServiceLocator ServiceLocator { get; set; }

/// <summary>
/// ab_Recursive matters because a set can hold other sets through AddSetToSet and AddToSet.
/// </summary>
IComponent[] GetActiveComponents (string as_SetId, bool ab_Recursive);

// Configuration
void LoadConfiguration (XmlElement ak_XmlElement);
void LoadConfiguration (Stream ak_Stream);
void LoadConfiguration (TextReader ak_Reader);
void LoadConfiguration (string as_FilePath);
void LoadConfigurationFromResource (Assembly ak_Assembly, string as_BaseName, string as_ResourceName);

// Component Set
void AddSet (string as_SetId);
void DeleteSet (string as_SetId);
/// <summary>
/// Adds component members and nested set members in one call, as two separate arrays.
/// </summary>
void AddToSet (string as_SetId, string[] ak_ComponentIds, string[] ak_SetIds);
void DeleteAllFromSet (string as_SetId);
void ExcludeFromSet (string as_SetId, string[] ak_ComponentIds, string[] ak_SetIds);
void AddComponentToSet (string as_SetId, string as_ComponentId);
void AddSetToSet (string as_SetId, string as_SetIdToAdd);
void ExcludeComponentFromSet (string as_SetId, string as_ComponentId);
void ExcludeSetFromSet (string as_SetId, string as_SetIdToRemove);

void ActivateSet (string as_SetId);

// Component
void AddComponent (string as_ComponentId, Type ak_Type, object ak_Arguments);
void DeleteComponent (string as_ComponentId);
void AddAndActivateComponent (string as_ComponentId, Type ak_Type, object ak_Arguments);
/// <summary>
/// Only ActivateComponent returns a bool; the other component calls return nothing.
/// </summary>
bool ActivateComponent (string as_ComponentId);
void DeactivateComponent (string as_ComponentId);
} // interface IComponentLoader



} // namespace Dralevio.Common.Components
