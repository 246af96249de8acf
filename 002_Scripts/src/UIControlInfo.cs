/*
 * Stores one UI control's settings as string, bool, int, float and Vector4 values, each kept in a
 * slot picked by an integer key constant. Every getter checks this instance's own store first,
 * then recurses into baseInfo, and finally returns the caller's default, so a derived info only
 * needs to hold its overrides. Setters write only the local store and allocate it on first use.
 * Child lists are combined along the same chain: this info's own children come first, then the
 * base's combined children, with entries from a per-instance ignore list skipped. A few values are
 * derived rather than stored: altSetup can append the screen orientation, allHandlers joins
 * handlers from every base, and the size-style setters split "w,h" strings into two properties.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Priralin
{
	public class UIControlInfo
	{
		/// <summary>
		/// Next info in the fallback chain; null ends every lookup with the default. The getters
		/// recurse along this link, so the chain has to end in null.
		/// </summary>
		public UIControlInfo baseInfo = null;		
		/// <summary>
		/// This info's own children; GetCombinedChild indexes these before the children reached
		/// through baseInfo.
		/// </summary>
		public UIControlInfo[] children = null;

		#region Internal Helpers

		/// <summary>
		/// A fixed-size map keyed by small integer constants. A parallel bool array records which
		/// slots were assigned, so a stored 0.0f can be told apart from an unset slot. Keys must
		/// lie in [0, size), or the array access throws IndexOutOfRangeException.
		/// </summary>
		private class EnumMap_Float
		{		
			private bool[] assignedValues = null;
			private float[] values = null;

			/// <summary>
			/// Private, so instances can only come from Create, which always allocates both arrays
			/// together.
			/// </summary>
			private EnumMap_Float() { }
		
			public static EnumMap_Float Create(int size)
			{
				return new EnumMap_Float()
				{
					values = new float[size],
					assignedValues = new bool[size]
				};
			}
		
			public void Set(int key, float value)
			{
				values[key] = value;
				assignedValues[key] = true;
			}
		
			/// <summary>
			/// Returns whatever sits in the slot even when it is unassigned (the default, or the
			/// last value after RemoveKey); callers check ContainsKey first.
			/// </summary>
			public float Get(int key)
			{
				return values[key];
			}
		
			public bool ContainsKey(int key)
			{
				return assignedValues[key];
			}
		
			/// <summary>
			/// Only the flag is cleared; the old value stays in the array, but ContainsKey now
			/// reports false, so getters fall back to baseInfo.
			/// </summary>
			public void RemoveKey(int key)
			{
				assignedValues[key] = false;
			}
		}
		
		/// <summary>
		/// Same layout and rules as EnumMap_Float, holding Vector4 values.
		/// </summary>
		private class EnumMap_Vector4
		{		
			private bool[] assignedValues = null;
			private Vector4[] values = null;
		
			private EnumMap_Vector4() { }
		
			public static EnumMap_Vector4 Create(int size)
			{
				return new EnumMap_Vector4()
				{
					values = new Vector4[size],
					assignedValues = new bool[size]
				};
			}
		
			public void Set(int key, Vector4 value)
			{
				values[key] = value;
				assignedValues[key] = true;
			}
		
			public Vector4 Get(int key)
			{
				return values[key];
			}
		
			public bool ContainsKey(int key)
			{
				return assignedValues[key];
			}
		
			public void RemoveKey(int key)
			{
				assignedValues[key] = false;
			}
		}		

		/// <summary>
		/// Same layout and rules as EnumMap_Float; here the separate flag array is what lets an
		/// explicit false stop the fallback to baseInfo.
		/// </summary>
		private class EnumMap_Bool
		{		
			private bool[] assignedValues = null;
			private bool[] values = null;
		
			private EnumMap_Bool() { }
		
			public static EnumMap_Bool Create(int size)
			{
				return new EnumMap_Bool()
				{
					values = new bool[size],
					assignedValues = new bool[size]
				};
			}
		
			public void Set(int key, bool value)
			{
				values[key] = value;
				assignedValues[key] = true;
			}
		
			public bool Get(int key)
			{
				return values[key];
			}
		
			public bool ContainsKey(int key)
			{
				return assignedValues[key];
			}
		
			public void RemoveKey(int key)
			{
				assignedValues[key] = false;
			}
		}

		/// <summary>
		/// Same layout and rules as EnumMap_Float, holding int values.
		/// </summary>
		private class EnumMap_Int
		{		
			private bool[] assignedValues = null;
			private int[] values = null;
		
			private EnumMap_Int() { }
		
			public static EnumMap_Int Create(int size)
			{
				return new EnumMap_Int()
				{
					values = new int[size],
					assignedValues = new bool[size]
				};
			}
		
			public void Set(int key, int value)
			{
				values[key] = value;
				assignedValues[key] = true;
			}
		
			public int Get(int key)
			{
				return values[key];
			}
		
			public bool ContainsKey(int key)
			{
				return assignedValues[key];
			}
		
			public void RemoveKey(int key)
			{
				assignedValues[key] = false;
			}
		}

		#endregion
		
		#region SpecialCopy

		/// <summary>
		/// Array.Clone is shallow, and only commonProperties gets a new array, so type, id, width,
		/// height and offset can change on the copy without touching the source. The other stores,
		/// children and the ignore list stay shared references. Setting, say, a bool on either
		/// object writes into the shared map when it already exists, so both see the change. If
		/// that store was still null, the setter allocates a fresh map on the object being changed
		/// only.
		/// </summary>
		public UIControlInfo SpecialCopy()
		{
			return new UIControlInfo()
			{
				baseInfo = baseInfo,
				children = children,
				commonProperties = (string[])commonProperties.Clone(),
				properties = properties,
				floatProperties = floatProperties,
				vector4Properties = vector4Properties,
				boolProperties = boolProperties,
				intProperties = intProperties,
				combinedChildrenToIgnore = combinedChildrenToIgnore
			};
		}

		#endregion

		#region Properties 

		#region Values

		/// <summary>
		/// Slot indices into properties. SetProperty allocates that array with _Size elements, so a
		/// new key needs a value below _Size, and _Size must be raised to match.
		/// </summary>
		private static class Value
		{
			public const int align = 0;
			public const int atlasId = 1;
			public const int axis = 2;
			public const int borderSize = 3;
			public const int color = 4;
			public const int customTexture = 5;
			public const int disabledControlId = 6;
			public const int downControlId = 7;
			public const int fontId = 8;
			public const int fontSize = 9;
			public const int handlers = 10;
			public const int heightDeduction = 11;
			public const int materialPath = 12;
			public const int maxHeight = 13; 
			public const int maxWidth = 14;
			public const int minHeight = 15;
			public const int minWidth = 16;
			public const int normalControlId = 17;
			public const int onBecomeVisibleAnim = 18;		
			public const int resourcePath = 19;
			public const int spacing = 20;
			public const int spriteId = 21;
			public const int text = 22;
			public const int textId = 23;
			public const int textAlign = 24;
			public const int widthDeduction = 25;
			public const int zOffsetId = 26;
			public const int forceShader = 27;
			public const int forceCase = 28;
			public const int metadata = 29;
			public const int altSetup = 30;
			public const int debugColor = 31;
			public const int url = 32;
			public const int dropShadowOffset = 33;
			public const int dropShadowColor = 34;
			public const int allowedDragOutDirections = 35;

			/// <summary>
			/// 36 is one more than the largest key, allowedDragOutDirections (35).
			/// </summary>
			public const int _Size = 36; // Used when creating things.
		}

		/// <summary>
		/// Slot indices into commonProperties, which every instance allocates at construction.
		/// </summary>
		private static class CommonValue
		{
			public const int type = 0;
			public const int id = 1;
			public const int height = 2;
			public const int width = 3;
			public const int offset = 4;			

			public const int _Size = 5; // Used when creating things.
		}

		/// <summary>
		/// Slot indices into boolProperties; _Size (22) is one more than doubleBuffer (21).
		/// </summary>
		private static class BoolValue
		{
			public const int autoRepeat = 0;
			public const int clipChildren = 1;
			public const int enableClipping = 2;
			public const int fitChildren = 3;
			public const int fitToParentWidth = 4;
			public const int flipUVsHorizontally = 5;
			public const int flipUVsVertically = 6;
			public const int preserveAspect = 7;
			public const int preserveSpriteDimensions = 8;
			public const int inheritZOffset = 9;
			public const int scrollSensitive = 10;
			public const int sortChildren = 11;			
			public const int updateChildren = 12;
			public const int useWholeTexture = 13;
			public const int keepWithinView = 14;
			public const int allowOnlyOneButtonDown = 15;
			public const int autoAlignWithParent = 16;
			public const int autoOrientationAltSetup = 17;
			public const int visible = 18;
			public const int disableClipping = 19;
			public const int dropShadow = 20;
			public const int doubleBuffer = 21;
			
			public const int _Size = 22; // Used when creating things.
		}

		/// <summary>
		/// Slot indices into floatProperties; _Size is the map's fixed capacity.
		/// </summary>
		private static class FloatValue
		{
			public const int momentumFactor = 0;
			public const int sortOrder = 1;
			public const int zOffset = 2;
			public const int _Size = 3; // Used when creating things.
		}

		/// <summary>
		/// Slot indices into intProperties; _Size is the map's fixed capacity.
		/// </summary>
		private static class IntValue
		{
			public const int columns = 0;
			public const int rows = 1;
			public const int interactionPriority = 2;
			public const int extraKerning = 3;

			public const int _Size = 4; // Used when creating things.
		}

		/// <summary>
		/// innerUVs is the only Vector4 slot.
		/// </summary>
		private static class Vector4Value
		{
			public const int innerUVs = 0;
			public const int _Size = 1;
		}
		
		#endregion

		#region Helpers

		/// <summary>
		/// The only store allocated up front; the others stay null until their first set, so an
		/// info with no overrides of a kind carries no array for it.
		/// </summary>
		private string[] commonProperties = new string[CommonValue._Size];
		private string[] properties = null;
		private EnumMap_Float floatProperties = null;
		private EnumMap_Vector4 vector4Properties = null;
		private EnumMap_Bool boolProperties = null;		
		private EnumMap_Int intProperties = null;

		/// <summary>
		/// A null slot counts as unset, so assigning null to a string property makes it inherit
		/// from baseInfo again. Example: if the base has color "255,0,0" and the derived info sets
		/// color = null, reading the derived color gives "255,0,0".
		/// </summary>
		private string GetProperty(int key, string defaultValue = "")
		{
			if (properties != null && properties[key] != null) {
				return properties[key];
			}
			if (baseInfo != null) {
				return baseInfo.GetProperty(key, defaultValue);
			}	
			return defaultValue;
		}

		/// <summary>
		/// The array is created at full Value._Size on the first write of any string key.
		/// </summary>
		private void SetProperty(int key, string value)
		{
			if (properties == null) {
				properties = new string[Value._Size];
			}
			properties[key] = value;
		}

		/// <summary>
		/// Same fallback as GetProperty without a null check on the array, because commonProperties
		/// is allocated for every instance.
		/// </summary>
		private string GetCommonProperty(int key, string defaultValue = "")
		{
			if (commonProperties[key] != null) {
				return commonProperties[key];
			}
			if (baseInfo != null) {
				return baseInfo.GetCommonProperty(key, defaultValue);
			}
			return defaultValue;
		}

		private void SetCommonProperty(int key, string value)
		{
			commonProperties[key] = value;
		}		

		/// <summary>
		/// Because the check is ContainsKey, an explicitly set 0.0f is returned here instead of the
		/// base's value.
		/// </summary>
		private float GetFloatProperty(int key, float defaultValue = 0.0f)
		{
			if (floatProperties != null && floatProperties.ContainsKey(key)) {
				return floatProperties.Get(key);
			}
			if (baseInfo != null) {
				return baseInfo.GetFloatProperty(key, defaultValue);
			}
			return defaultValue;
		}

		private void SetFloatProperty(int key, float value)
		{
			if (floatProperties == null) {
				floatProperties = EnumMap_Float.Create(FloatValue._Size);
			}
			floatProperties.Set(key, value);
		}

		/// <summary>
		/// Reports whether any info in the chain assigned the key. hasInnerUVs needs this because
		/// GetVector4Property returns Vector4.zero both for "unset" and for a stored zero.
		/// </summary>
		private bool HasVector4Property(int key)
		{
			if (vector4Properties != null && vector4Properties.ContainsKey(key)) {
				return true;
			}
			if (baseInfo != null) {
				return baseInfo.HasVector4Property(key);
			}			
			return false;
		}

		private Vector4 GetVector4Property(int key)
		{
			return GetVector4Property(key, Vector4.zero);
		}

		private Vector4 GetVector4Property(int key, Vector4 defaultValue)
		{
			if (vector4Properties != null && vector4Properties.ContainsKey(key)) {
				return vector4Properties.Get(key);
			}
			if (baseInfo != null) {
				return baseInfo.GetVector4Property(key, defaultValue);
			}
			return defaultValue;
		}

		private void SetVector4Property(int key, Vector4 value)
		{
			if (vector4Properties == null) {
				vector4Properties = EnumMap_Vector4.Create(Vector4Value._Size);
			}
			vector4Properties.Set(key, value);
		}

		public delegate float ZOffsetFunc(string s);

		/// <summary>
		/// Static and shared by every instance. When set, it turns a zOffsetId string into a
		/// numeric offset.
		/// </summary>
		public static ZOffsetFunc zOffsetFunc = null;		
		/// <summary>
		/// A non-empty zOffsetId found anywhere in the chain takes priority over a numeric zOffset,
		/// even one set locally. Example: the base has zOffsetId "x" and the derived info sets
		/// zOffset = 5; with zOffsetFunc set, the derived zOffset reads zOffsetFunc("x"), not 5.
		/// Without zOffsetFunc, the ID is ignored.
		/// </summary>
		private float GetZOffset()
		{
			if (zOffsetFunc != null) {
				string id = GetProperty(Value.zOffsetId, null);
				if (id != null && id.Length > 0) {
					return zOffsetFunc(id);
				}				
			}
			return GetFloatProperty(FloatValue.zOffset, 0.0f);
		}

		private int GetIntProperty(int key, int defaultValue = 0)
		{
			if (intProperties != null && intProperties.ContainsKey(key)) {
				return intProperties.Get(key);
			}
			if (baseInfo != null) {
				return baseInfo.GetIntProperty(key, defaultValue);
			}
			return defaultValue;
		}

		private void SetIntProperty(int key, int value)
		{
			if (intProperties == null) {
				intProperties = EnumMap_Int.Create(IntValue._Size);
			}
			intProperties.Set(key, value);
		}

		private bool GetBoolProperty(int key, bool defaultValue = false)
		{
			if (boolProperties != null && boolProperties.ContainsKey(key)) {
				return boolProperties.Get(key);
			}
			if (baseInfo != null) {
				return baseInfo.GetBoolProperty(key, defaultValue);
			}
			return defaultValue;
		}

		private void SetBoolProperty(int key, bool value)
		{
			if (boolProperties == null) {
				boolProperties = EnumMap_Bool.Create(BoolValue._Size);
			}
			boolProperties.Set(key, value);
		}
		
		#endregion

		#region All Properties

		#region String

		/// <summary>
		/// Each string property returns null when no info in the chain sets it; each setter writes
		/// only this instance's slot. height, id, offset and width use commonProperties, and the
		/// rest use properties.
		/// </summary>
		public string align { get { return GetProperty(Value.align, null); } set { SetProperty(Value.align, value); } }
		public string atlasId { get { return GetProperty(Value.atlasId, null); } set { SetProperty(Value.atlasId, value); } }
		public string axis { get { return GetProperty(Value.axis, null); } set { SetProperty(Value.axis, value); } }
		public string borderSize { get { return GetProperty(Value.borderSize, null); } set { SetProperty(Value.borderSize, value); } }
		public string color { get { return GetProperty(Value.color, null); } set { SetProperty(Value.color, value); } }
		public string customTexture { get { return GetProperty(Value.customTexture, null); } set { SetProperty(Value.customTexture, value); } }
		public string debugColor { get { return GetProperty(Value.debugColor, null); } set { SetProperty(Value.debugColor, value); } }
		public string disabledControlId { get { return GetProperty(Value.disabledControlId, null); } set { SetProperty(Value.disabledControlId, value); } }
		public string downControlId { get { return GetProperty(Value.downControlId, null); } set { SetProperty(Value.downControlId, value); } }
		public string dropShadowOffset { get { return GetProperty(Value.dropShadowOffset, null); } set { SetProperty(Value.dropShadowOffset, value); } }
		public string dropShadowColor { get { return GetProperty(Value.dropShadowColor, null); } set { SetProperty(Value.dropShadowColor, value); } }
		public string fontId { get { return GetProperty(Value.fontId, null); } set { SetProperty(Value.fontId, value); } }
		public string fontSize { get { return GetProperty(Value.fontSize, null); } set { SetProperty(Value.fontSize, value); } }
		public string forceShader { get { return GetProperty(Value.forceShader, null); } set { SetProperty(Value.forceShader, value); } }
		public string forceCase { get { return GetProperty(Value.forceCase, null); } set { SetProperty(Value.forceCase, value); } }
		public string handlers { get { return GetProperty(Value.handlers, null); } set { SetProperty(Value.handlers, value); } }
		public string height { get { return GetCommonProperty(CommonValue.height, null); } set { SetCommonProperty(CommonValue.height, value); } }
		public string heightDeduction { get { return GetProperty(Value.heightDeduction, null); } set { SetProperty(Value.heightDeduction, value); } }
		public string id { get { return GetCommonProperty(CommonValue.id, null); } set { SetCommonProperty(CommonValue.id, value); } }
		public string materialPath { get { return GetProperty(Value.materialPath, null); } set { SetProperty(Value.materialPath, value); } }
		public string maxHeight { get { return GetProperty(Value.maxHeight, null); } set { SetProperty(Value.maxHeight, value); } }
		public string maxWidth { get { return GetProperty(Value.maxWidth, null); } set { SetProperty(Value.maxWidth, value); } }
		public string metadata { get { return GetProperty(Value.metadata, null); } set { SetProperty(Value.metadata, value); } }
		public string minHeight { get { return GetProperty(Value.minHeight, null); } set { SetProperty(Value.minHeight, value); } }
		public string minWidth { get { return GetProperty(Value.minWidth, null); } set { SetProperty(Value.minWidth, value); } }
		public string normalControlId { get { return GetProperty(Value.normalControlId, null); } set { SetProperty(Value.normalControlId, value); } }
		public string onBecomeVisibleAnim { get { return GetProperty(Value.onBecomeVisibleAnim, null); } set { SetProperty(Value.onBecomeVisibleAnim, value); } }
		public string offset { get { return GetCommonProperty(CommonValue.offset, null); } set { SetCommonProperty(CommonValue.offset, value); } }
		public string resourcePath { get { return GetProperty(Value.resourcePath, null); } set { SetProperty(Value.resourcePath, value); } }
		public string spacing { get { return GetProperty(Value.spacing, null); } set { SetProperty(Value.spacing, value); } }
		public string spriteId { get { return GetProperty(Value.spriteId, null); } set { SetProperty(Value.spriteId, value); } }
		public string text { get { return GetProperty(Value.text, null); } set { SetProperty(Value.text, value); } }
		public string textId { get { return GetProperty(Value.textId, null); } set { SetProperty(Value.textId, value); } }
		public string textAlign { get { return GetProperty(Value.textAlign, null); } set { SetProperty(Value.textAlign, value); } }
		public string url { get { return GetProperty(Value.url, null); } set { SetProperty(Value.url, value); } }
		public string widthDeduction { get { return GetProperty(Value.widthDeduction, null); } set { SetProperty(Value.widthDeduction, value); } }
		public string zOffsetId { get { return GetProperty(Value.zOffsetId, null); } set { SetProperty(Value.zOffsetId, value); } }
		public string width { get { return GetCommonProperty(CommonValue.width, null); } set { SetCommonProperty(CommonValue.width, value); } }
		public string allowedDragOutDirections { get { return GetProperty(Value.allowedDragOutDirections, null); } set { SetProperty(Value.allowedDragOutDirections, value); } }

		/// <summary>
		/// Splits on commas. "100,50" gives width "100" and height "50"; "80" gives "80" for both;
		/// "1,2,3" gives "1" and "2". Pieces are not trimmed, so "100, 50" yields height " 50". For
		/// a null input it returns false and leaves both outputs unchanged.
		/// </summary>
		private static bool BreakDownDimensions(string s, ref string width, ref string height)
		{
			if (s != null) {
				string[] dims = s.Split(',');
				if (dims.Length >= 2) {
					width = dims[0];
					height = dims[1];
					return true;
				}
				else if (dims.Length == 1) {
					width = dims[0];
					height = dims[0];
					return true;
				}
			}
			return false;
		}

		#endregion

		#region altSetup and deviceOrientation 

		/// <summary>
		/// When autoOrientationAltSetup (possibly inherited) is true, the current orientation is
		/// appended to the stored list. Example: a stored "tablet" reads back as "tablet,landscape"
		/// on a landscape screen. The setter stores the raw value, so a read can differ from what
		/// was written.
		/// </summary>
		public string altSetup {
			get {
				string alt = GetProperty(Value.altSetup, null); 
				if (autoOrientationAltSetup) {
					// Add the portrait/landscape string to the list.
					if (alt == null) {
						alt = UIControlInfo.deviceOrientation;
					}
					else {
						alt = alt + "," + UIControlInfo.deviceOrientation;
					}
				}
				return alt;
			}
			set { SetProperty(Value.altSetup, value); } 
		}

		/// <summary>
		/// Portrait when aspect + 0.01 is below 2 × 320/480 (about 1.3333), that is, when the
		/// aspect is below about 1.3233. Examples: 1024x768 gives 1.3333, so landscape; 1280x1024
		/// gives 1.25, so portrait; 768x1024 gives 0.75, so portrait. The value is read from Screen
		/// on every call.
		/// </summary>
		public static string deviceOrientation { get {
				float aspect = (float)Screen.width / Screen.height;
				float phoneAspect = 320.0f / 480.0f;

				return (aspect + 0.01f < (phoneAspect * 2.0f)) ? "portrait" : "landscape";
			} 
		}

		/// <summary>
		/// The list is created only when there is something to add, so a null list stays null when
		/// altSetup is empty. Trimmed entries go in at index 0, ahead of existing ones. Example: a
		/// list ["a"] and altSetup "b, c" become ["b","c","a"]. Each altSetup read recomputes the
		/// orientation suffix.
		/// </summary>
		public void GetAltSetups(ref List<string> altSetups)
		{
			if (altSetup != null && altSetup.Length > 0) {
				string[] setups = altSetup.Split(',');
				if (setups != null && setups.Length > 0) {
					if (altSetups == null) {
						altSetups = new List<string>();
					}
					for (int i = 0; i < setups.Length; i++) {
						setups[i] = setups[i].Trim();
					}
					altSetups.InsertRange(0, setups);
				}
			}
		}

		#endregion

		#region allHandlers

		/// <summary>
		/// Reads each level's raw properties array instead of GetProperty, so every info
		/// contributes only its own handlers once. Walking outward, each base's non-empty handlers
		/// go in front of the accumulated text, so the root-most come first. Example: derived "c",
		/// base "b", base's base "a" give "a,b,c". Returns null if no level sets any.
		/// </summary>
		public string allHandlers { 
			get { 
				string allHandlers = (properties != null) ? properties[Value.handlers] : null;
				for (UIControlInfo info = this.baseInfo; info != null; info = info.baseInfo) {
					string handlers = (info.properties != null) ? info.properties[Value.handlers] : null;
					if (handlers != null && handlers.Length > 0) {
						allHandlers = (allHandlers != null && allHandlers.Length > 0) ? handlers + "," + allHandlers : handlers;
					}
				}
				return allHandlers;
			}
		}

		#endregion

		#region Common

		/// <summary>
		/// Write-only shorthand: "w,h" sets width and height, and a single value sets both. A null
		/// value changes neither.
		/// </summary>
		public string size { 
			set {
				string width = null, height = null;
				if (BreakDownDimensions(value, ref width, ref height)) {
					this.width = width;
					this.height = height;
				}
			}
		}

		/// <summary>
		/// Same splitting as size, into widthDeduction and heightDeduction.
		/// </summary>
		public string sizeDeduction { 
			set {
				string widthDeduction = null, heightDeduction = null;
				if (BreakDownDimensions(value, ref widthDeduction, ref heightDeduction)) {
					this.widthDeduction = widthDeduction;
					this.heightDeduction = heightDeduction;
				}
			}
		}

		/// <summary>
		/// Same splitting as size, into minWidth and minHeight.
		/// </summary>
		public string minSize { 
			set {
				string minWidth = null, minHeight = null;
				if (BreakDownDimensions(value, ref minWidth, ref minHeight)) {
					this.minWidth = minWidth;
					this.minHeight = minHeight;
				}
			}
		}

		/// <summary>
		/// Same splitting as size, into maxWidth and maxHeight.
		/// </summary>
		public string maxSize { 
			set {
				string maxWidth = null, maxHeight = null;
				if (BreakDownDimensions(value, ref maxWidth, ref maxHeight)) {
					this.maxWidth = maxWidth;
					this.maxHeight = maxHeight;
				}
			}
		}
		
		#endregion

		#region Color

		public Color GetColor(Color defaultValue)
		{
			return GetColorFunc(color, defaultValue);
		}

		public Color GetDebugColor(Color defaultValue)
		{
			return GetColorFunc(debugColor, defaultValue);
		}

		public Color GetDropShadowColor()
		{
			return GetColorFunc(dropShadowColor, Color.black);
		}

		/// <summary>
		/// A name registered with UISystem wins over parsing, so a registered name resolves even
		/// though it is not in "r,g,b" form.
		/// </summary>
		public Color GetColorFunc(string sColor, Color defaultValue)
		{
			if (UISystem.HasRegisteredColor(sColor)) {
				return UISystem.GetRegisteredColor(sColor);
			}

			return ParseColorString(sColor, defaultValue);
		}

		/// <summary>
		/// Expects 0–255 integers as "r,g,b" or "r,g,b,a". int.TryParse allows surrounding
		/// whitespace, so "255, 128, 0" works and gives (1, about 0.502, 0, 1). Values are not
		/// clamped: "510,0,0" gives r = 2.0. A bad alpha falls back to 255 silently, while a bad r,
		/// g or b, or fewer than three parts, logs an error and returns defaultValue. Null or empty
		/// input returns defaultValue without logging.
		/// </summary>
		public static Color ParseColorString(string colorStr, Color defaultValue)
		{
			if (colorStr != null && colorStr.Length > 0) {

				string[] split = colorStr.Split(',');
				if (split != null && split.Length >= 3) {
				
					int r = 0, g = 0, b = 0, a = 255;
					if (int.TryParse(split[0], out r) && 
					    int.TryParse(split[1], out g) &&
					    int.TryParse(split[2], out b)) {					
					
						if (split.Length >= 4) {
							if (!int.TryParse(split[3], out a)) {
								a = 255;
							}
						}
					
						return new Color(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);
					}
				}
				
				Debug.LogError("Error parsing color: " + colorStr);
			}
			
			return defaultValue;
		}

		/// <summary>
		/// The int cast truncates each channel and always writes four parts. For example 0.5 × 255
		/// = 127.5 becomes 127, so parsing it back gives about 0.498, not exactly 0.5.
		/// </summary>
		public void SetColor(Color c)
		{
			color = ((int)(c.r * 255)) + "," + ((int)(c.g * 255)) + "," + ((int)(c.b * 255)) + "," + ((int)(c.a * 255));
		}

		#endregion

		#region Combined Children and Combined Children To Ignore

		/// <summary>
		/// Whenever baseInfo is set, type is read from the end of the chain, and a type set on this
		/// instance is never returned. Example: the base type is "button" and the derived info sets
		/// type = "label"; reading the derived type still gives "button".
		/// </summary>
		public string type
		{
			get
			{
				return (baseInfo != null) ? baseInfo.type : GetCommonProperty(CommonValue.type, null);
			}
			set 
			{ 
				SetCommonProperty(CommonValue.type, value); 
			}
		}
		
		/// <summary>
		/// Own children plus the base's combined count, which already excludes the base's own
		/// ignores, minus this instance's ignore list. Example: 2 own, 3 from the base, 1 ignored
		/// gives 4. Each ignored entry should be one of these combined children for the count to
		/// match GetCombinedChild.
		/// </summary>
		public int combinedChildrenCount
		{
			get
			{
				int size = 0;
				
				if (children != null) {
					size += children.Length;
				}
				
				if (baseInfo != null) {
					size += baseInfo.combinedChildrenCount;
				}
				
				if (combinedChildrenToIgnore != null) {
					size -= combinedChildrenToIgnore.Count;
				}
				
				return size;
			}
		}
		
		/// <summary>
		/// Raw indexing over this level's children, then the rest of the chain. Example: with 2 own
		/// children, idx 3 becomes base index 1. The base side goes through the base's public
		/// GetCombinedChild, so the base's ignore list applies there. An index past the end logs an
		/// error and returns null.
		/// </summary>
		private UIControlInfo _GetCombinedChild(int idx)
		{
			if (children != null) {
				if (idx < children.Length) {
					return children[idx];
				}
				else {
					idx -= children.Length;	
				}
			}
			
			if (baseInfo != null) {
				return baseInfo.GetCombinedChild(idx);
			}
			
			Debug.LogError("Index out of bounds: " + idx);

			return null;
		}
		
		/// <summary>
		/// Walks raw indices in order, and each ignored child met before the target pushes the
		/// target up by one. Example: raw [A,B,C], B ignored, idx 1: at i=0, A is not ignored and
		/// idx≠0; at i=1, B is ignored, so idx becomes 2; at i=2, C matches, so C is returned. An
		/// idx past the visible range returns null.
		/// </summary>
		public UIControlInfo GetCombinedChild(int idx)
		{
			if (combinedChildrenToIgnore == null) {
				return _GetCombinedChild(idx);
			}
			
			// Adding the ignored count back gives the raw child count to scan.
			int lenCombinedChildren = this.combinedChildrenCount + combinedChildrenToIgnore.Count;
			for (int i = 0; i < lenCombinedChildren; i++) {
				UIControlInfo rawChild = _GetCombinedChild(i);
				if (ShouldIgnoreChild(rawChild)) {
					idx++;
				}
				else if (idx == i) {
					return rawChild;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Returns the first match in combined order, so an own child shadows a base child with the
		/// same id. Each GetCombinedChild call rescans from the start when an ignore list exists.
		/// The compared id can itself come from the child's own baseInfo.
		/// </summary>
		public UIControlInfo FindCombinedChild(string id)
		{
			if (id != null && id.Length > 0) {
				int lenCombinedChildren = this.combinedChildrenCount;
				for (int i = 0; i < lenCombinedChildren; i++) {
					UIControlInfo rawInfo = GetCombinedChild(i);
					if (rawInfo != null && rawInfo.id == id) {
						return rawInfo;
					}
				}
			}
			return null;
		}
		
		/// <summary>
		/// Children of the combined list, compared by reference, that GetCombinedChild skips and
		/// combinedChildrenCount subtracts.
		/// </summary>
		private List<UIControlInfo> combinedChildrenToIgnore = null;

		/// <summary>
		/// Duplicates are rejected with an error log; adding one twice would subtract it twice from
		/// combinedChildrenCount. The class defines no Equals override, so Contains compares
		/// references.
		/// </summary>
		public void AddChildToIgnore(UIControlInfo child)
		{
			if (combinedChildrenToIgnore == null) {
				combinedChildrenToIgnore = new List<UIControlInfo>();
			}

			if (combinedChildrenToIgnore.Contains(child)) {
				Debug.LogError("List already contains this item.");
				return;
			}

			combinedChildrenToIgnore.Add(child);
		}

		/// <summary>
		/// A null child is never treated as ignored.
		/// </summary>
		private bool ShouldIgnoreChild(UIControlInfo child)
		{
			if (child == null || combinedChildrenToIgnore == null) {
				return false;
			}
			return combinedChildrenToIgnore.Contains(child);
		}
		
		#endregion
		
		#region Bitmap Font

		public int extraKerning {
			get { return GetIntProperty(IntValue.extraKerning); }
			set { SetIntProperty(IntValue.extraKerning, value); }
		}
		
		#endregion

		#region Table

		public int columns {
			get { return GetIntProperty(IntValue.columns, 0); }
			set { SetIntProperty(IntValue.columns, value); }
		}

		public int rows {
			get { return GetIntProperty(IntValue.rows, 0); }
			set { SetIntProperty(IntValue.rows, value); }
		}
		#endregion

		#region TextureAnimator

		public bool autoRepeat {
			get { return GetBoolProperty(BoolValue.autoRepeat, false); }
			set { SetBoolProperty(BoolValue.autoRepeat, value); }
		}

		#endregion
	
		#region UIDraggablePanel

		/// <summary>
		/// 0.83 is returned only when no info in the chain sets the factor.
		/// </summary>
		public float momentumFactor {
			get { return GetFloatProperty(FloatValue.momentumFactor, 0.83f); }
			set  { SetFloatProperty(FloatValue.momentumFactor, value); }
		}

		#endregion UIDraggablePanel

		#region UIPanel
	
		public bool clipChildren {
			get { return GetBoolProperty(BoolValue.clipChildren, false); }
			set { SetBoolProperty(BoolValue.clipChildren, value); }
		}

		public bool fitChildren {
			get { return GetBoolProperty(BoolValue.fitChildren, false); }
			set { SetBoolProperty(BoolValue.fitChildren, value); }
		}

		public bool keepWithinView {
			get { return GetBoolProperty(BoolValue.keepWithinView, false); }
			set { SetBoolProperty(BoolValue.keepWithinView, value); }
		}

		public bool fitToParentWidth {
			get { return GetBoolProperty(BoolValue.fitToParentWidth, false); }
			set { SetBoolProperty(BoolValue.fitToParentWidth, value); }
		}
		
		public bool flipUVsHorizontally {
			get { return GetBoolProperty(BoolValue.flipUVsHorizontally, false); }
			set { SetBoolProperty(BoolValue.flipUVsHorizontally, value); }
		}

		public bool flipUVsVertically {
			get { return GetBoolProperty(BoolValue.flipUVsVertically, false); }
			set { SetBoolProperty(BoolValue.flipUVsVertically, value); }
		}
		
		public bool enableClipping {
			get { return GetBoolProperty(BoolValue.enableClipping, false); }
			set { SetBoolProperty(BoolValue.enableClipping, value); }
		}

		public bool disableClipping {
			get { return GetBoolProperty(BoolValue.disableClipping, false); }
			set { SetBoolProperty(BoolValue.disableClipping, value); }
		}		

		public bool doubleBuffer {
			get { return GetBoolProperty(BoolValue.doubleBuffer, false); }
			set { SetBoolProperty(BoolValue.doubleBuffer, value); }
		}

		#endregion UIPanel

		#region UISprite

		public bool preserveAspect {
			get { return GetBoolProperty(BoolValue.preserveAspect, false); }
			set { SetBoolProperty(BoolValue.preserveAspect, value); }
		}

		public bool preserveSpriteDimensions {
			get { return GetBoolProperty(BoolValue.preserveSpriteDimensions, false); }
			set { SetBoolProperty(BoolValue.preserveSpriteDimensions, value); }
		}
		
		#endregion UISprite

		#region UIWidget

		/// <summary>
		/// True if any info in the chain assigned innerUVs, even to Vector4.zero.
		/// </summary>
		public bool hasInnerUVs { get { return HasVector4Property(Vector4Value.innerUVs); } }
		
		public Vector4 innerUVs {
			get { return GetVector4Property(Vector4Value.innerUVs); }
			set { SetVector4Property(Vector4Value.innerUVs, value); }
		}

		/// <summary>
		/// Unlike most flags here, this one defaults to true when unset along the whole chain.
		/// </summary>
		public bool dropShadow {
			get { return GetBoolProperty(BoolValue.dropShadow, true); }
			set { SetBoolProperty(BoolValue.dropShadow, value); }
		}

		public bool inheritZOffset {
			get { return GetBoolProperty(BoolValue.inheritZOffset, false); }
			set { SetBoolProperty(BoolValue.inheritZOffset, value); }
		}
		
		#endregion

		#region UIWrapContent

		public bool scrollSensitive {
			get { return GetBoolProperty(BoolValue.scrollSensitive, false); }
			set { SetBoolProperty(BoolValue.scrollSensitive, value); }
		}

		public bool sortChildren {
			get { return GetBoolProperty(BoolValue.sortChildren, false); }
			set { SetBoolProperty(BoolValue.sortChildren, value); }
		}
		
		public bool updateChildren {
			// Defaults to true when unset along the whole chain.
			get { return GetBoolProperty(BoolValue.updateChildren, true); }
			set { SetBoolProperty(BoolValue.updateChildren, value); }
		}
		
		#endregion

		#region SpriteRoot

		public bool useWholeTexture {
			get { return GetBoolProperty(BoolValue.useWholeTexture, false); }
			set { SetBoolProperty(BoolValue.useWholeTexture, value); }
		}

		#endregion

		#region Button

		public bool allowOnlyOneButtonDown {
			get { return GetBoolProperty(BoolValue.allowOnlyOneButtonDown, false); }
			set { SetBoolProperty(BoolValue.allowOnlyOneButtonDown, value); }
		}

		public bool autoAlignWithParent {
			get { return GetBoolProperty(BoolValue.autoAlignWithParent, false); }
			set { SetBoolProperty(BoolValue.autoAlignWithParent, value); }
		}

		public bool autoOrientationAltSetup {
			get { return GetBoolProperty(BoolValue.autoOrientationAltSetup, false); }
			set { SetBoolProperty(BoolValue.autoOrientationAltSetup, value); }
		}

		
		#endregion

		#region UIControlInterface

		public bool visible {
			// Defaults to true when unset along the whole chain, so a control shows unless some
			// info sets this to false.
			get { return GetBoolProperty(BoolValue.visible, true); }
			set { SetBoolProperty(BoolValue.visible, value); }
		}

		public int interactionPriority {
			get { return GetIntProperty(IntValue.interactionPriority, 0); }
			set { SetIntProperty(IntValue.interactionPriority, value); }
		}
		
		public float sortOrder {
			get { return GetFloatProperty(FloatValue.sortOrder, 0.0f); }
			set { SetFloatProperty(FloatValue.sortOrder, value); }
		}
		
		/// <summary>
		/// The setter stores the numeric value only. If a zOffsetId is present in the chain and
		/// zOffsetFunc is set, the getter returns the function's result instead, so the value read
		/// back can differ from the one written.
		/// </summary>
		public float zOffset {
			get { return GetZOffset(); }
			set { SetFloatProperty(FloatValue.zOffset, value); }
		}
		
		#endregion
		
		#endregion

		#endregion
	}
}
