/*
 * Defines plain record classes, each a set of private backing fields exposed through get/set
 * properties with no validation, so any value, including null strings and zero or negative
 * numbers, is stored as given. Several classes hold integer fields named after other records
 * (TopicID, GroupID, KeywordID, Parent), but nothing here resolves or checks those references.
 * Only a few members do more than store a value: small predicates on AccessExtender and
 * AccessFile, and AccessVariable, which parses its Properties string into two derived date-time
 * fields each time Properties is assigned. AccessTOCTopic and AccessTopic each hold a list of
 * children of their own type, so callers can build trees from them.
 */
using System;
using System.Collections.Generic;

namespace TELTATRO.CatapultD2HImportKit {
	/// <summary>
	/// Four independent integers with no defaults beyond zero; nothing ties Topic or ContextID to
	/// any other record.
	/// </summary>
	public class AccessAlias {
		private int mTopic;
		private int mValue;
		private int mAuto;
		private int mCustom;
		public int Topic {
			get {
				return mTopic;
			}
			set {
				mTopic = value;
			}
		}
		/// <summary>
		/// ContextID reads and writes the field mValue, so code that looks for that field has to go
		/// through ContextID.
		/// </summary>
		public int ContextID {
			get {
				return mValue;
			}
			set {
				mValue = value;
			}
		}
		public int Auto {
			get {
				return mAuto;
			}
			set {
				mAuto = value;
			}
		}
		public int Custom {
			get {
				return mCustom;
			}
			set {
				mCustom = value;
			}
		}
	}
	
	/// <summary>
	/// Three integer IDs only; a new instance has all of them at zero, and nothing checks that
	/// TopicID or GroupID exist anywhere.
	/// </summary>
	public class AccessAssociation
	{
		private int mID;
		private int mTopic;
		private int mGroup;
		public int ID {
			get {
				return mID;
			}
			set {
				mID = value;
			}
		}
		public int TopicID {
			get {
				return mTopic;
			}
			set {
				mTopic = value;
			}
		}
		public int GroupID {
			get {
				return mGroup;
			}
			set {
				mGroup = value;
			}
		}
	}
	
	/// <summary>
	/// Name and Value start as null, and Style, Script and Number as zero, until a caller sets
	/// them.
	/// </summary>
	public class AccessAttribute
	{
		private int mID;
		private string mName;
		private string mValue;
		private int mStyle;
		private int mScript;
		private int mNumber;
		public int ID {
			get {
				return mID;
			}
			set {
				mID = value;
			}
		}
		public string Name {
			get {
				return mName;
			}
			set {
				mName = value;
			}
		}
		public string Value {
			get {
				return mValue;
			}
			set {
				mValue = value;
			}
		}
		public int Style {
			get {
				return mStyle;
			}
			set {
				mStyle = value;
			}
		}
		public int Script {
			get {
				return mScript;
			}
			set {
				mScript = value;
			}
		}
		public int Number {
			get {
				return mNumber;
			}
			set {
				mNumber = value;
			}
		}
	}
	
	/// <summary>
	/// A fresh instance has null strings, zero numbers and Auto false, so IsGlossaryFile returns
	/// false for every fileID until Name is set to "glossary".
	/// </summary>
	public class AccessExtender
	{
		private int mID;
		private string mTable;
		private string mName;
		private string mValue;
		private int mNumber;
		private int mTarget;
		private bool mAuto;
		private int mPkID;
		public int ID {
			get {
				return mID;
			}
			set {
				mID = value;
			}
		}
		public string Table {
			get {
				return mTable;
			}
			set {
				mTable = value;
			}
		}
		public string Name {
			get {
				return mName;
			}
			set {
				mName = value;
			}
		}
		public string Value {
			get {
				return mValue;
			}
			set {
				mValue = value;
			}
		}
		/// <summary>
		/// Backed by mNumber. IsGlossaryFile compares this value, not ID, against the file id.
		/// </summary>
		public int AccessFileNumber {
			get {
				return mNumber;
			}
			set {
				mNumber = value;
			}
		}
		public int Target {
			get {
				return mTarget;
			}
			set {
				mTarget = value;
			}
		}
		public bool Auto {
			get {
				return mAuto;
			}
			set {
				mAuto = value;
			}
		}
		public int PkID {
			get {
				return mPkID;
			}
			set {
				mPkID = value;
			}
		}
		/// <summary>
		/// Both tests must hold. The string comparison is ordinal and case-sensitive, and a null
		/// Name gives false rather than an exception. Example: AccessFileNumber 7 and Name
		/// "glossary" give true for 7 and false for 8, while Name "Glossary" gives false for 7.
		/// </summary>
		public bool IsGlossaryFile(int fileID)
		{
			return (mNumber == fileID && mName == "glossary");
		}
	}
	
	/// <summary>
	/// Flat record of file settings; the four helper methods at the end each read one field and
	/// change no state.
	/// </summary>
	public class AccessFile
	{
		private int mID;
		private string mName;
		private int mType;
		private bool mDirty;
		private bool mSplit;
		private int mOrder;
		private int mHh_split;
		private bool mHh_textpop;
		private bool mSingleTopic;
		private int mStyle;
		private string mTitle;
		private int mTopic;
		private string mBasename;
		private int mLevel;
		private int mValid;
		private bool mHasPageRefs;
		private bool mVariable;
		/// <summary>
		/// Dirty2 is its own field; setting Dirty leaves it unchanged and the reverse also holds.
		/// </summary>
		private bool mDirty2;
		private int mHasEmbeddedTopics;
		private bool mIsEmbeddedTopic;
		public int ID {
			get {
				return mID;
			}
			set {
				mID = value;
			}
		}
		public string Name {
			get {
				return mName;
			}
			set {
				mName = value;
			}
		}
		public int Type {
			get {
				return mType;
			}
			set {
				mType = value;
			}
		}
		public bool Dirty {
			get {
				return mDirty;
			}
			set {
				mDirty = value;
			}
		}
		public bool Split {
			get {
				return mSplit;
			}
			set {
				mSplit = value;
			}
		}
		public int Order {
			get {
				return mOrder;
			}
			set {
				mOrder = value;
			}
		}
		public int Hh_split {
			get {
				return mHh_split;
			}
			set {
				mHh_split = value;
			}
		}
		public bool Hh_textpop {
			get {
				return mHh_textpop;
			}
			set {
				mHh_textpop = value;
			}
		}
		public bool SingleTopic {
			get {
				return mSingleTopic;
			}
			set {
				mSingleTopic = value;
			}
		}
		public int Style {
			get {
				return mStyle;
			}
			set {
				mStyle = value;
			}
		}
		public string Title {
			get {
				return mTitle;
			}
			set {
				mTitle = value;
			}
		}
		public int TopicID {
			get {
				return mTopic;
			}
			set {
				mTopic = value;
			}
		}
		public string Basename {
			get {
				return mBasename;
			}
			set {
				mBasename = value;
			}
		}
		public int Level {
			get {
				return mLevel;
			}
			set {
				mLevel = value;
			}
		}
		public int Valid {
			get {
				return mValid;
			}
			set {
				mValid = value;
			}
		}
		public bool HasPageRefs {
			get {
				return mHasPageRefs;
			}
			set {
				mHasPageRefs = value;
			}
		}
		public bool Variable {
			get {
				return mVariable;
			}
			set {
				mVariable = value;
			}
		}
		public bool Dirty2 {
			get {
				return mDirty2;
			}
			set {
				mDirty2 = value;
			}
		}
		public int HasEmbeddedTopics {
			get {
				return mHasEmbeddedTopics;
			}
			set {
				mHasEmbeddedTopics = value;
			}
		}
		public bool IsEmbeddedTopic {
			get {
				return mIsEmbeddedTopic;
			}
			set {
				mIsEmbeddedTopic = value;
			}
		}
		/// <summary>
		/// True only when Type is exactly 10; every other value, including the default 0, gives
		/// false.
		/// </summary>
		public bool IsXmlFile()
		{
			return (mType == 10);
		}
		
		/// <summary>
		/// Returns the same field as the SingleTopic property, so the two always agree.
		/// </summary>
		public bool IsSingleTopic()
		{
			return mSingleTopic;
		}
		
		/// <summary>
		/// Reads the Variable flag; there is no separate snippet field, so setting Variable is the
		/// only way to change this result.
		/// </summary>
		public bool IsSnippetFile()
		{
			return mVariable;
		}
		
		/// <summary>
		/// Compares only this instance's TopicID with the argument; it searches no collection.
		/// Example: TopicID 12 gives true for 12 and false for 13, and a new instance gives true
		/// for 0.
		/// </summary>
		public bool FileExistsByTopicID(int topicID)
		{
			return (mTopic == topicID);
		}
	}

	public class AccessGroup
	{
		private int mID;
		private string mName;
		public int ID {
			get {
				return mID;
			}
			set {
				mID = value;
			}
		}
		public string Name {
			get {
				return mName;
			}
			set {
				mName = value;
			}
		}
	}
	
	public class AccessIndex
	{
		private int mID;
		private int mTopicID;
		private int mKeywordID;
		private int mType;
		public int ID {
			get {
				return mID;
			}
			set {
				mID = value;
			}
		}
		public int TopicID {
			get {
				return mTopicID;
			}
			set {
				mTopicID = value;
			}
		}
		public int KeywordID {
			get {
				return mKeywordID;
			}
			set {
				mKeywordID = value;
			}
		}
		public int Type {
			get {
				return mType;
			}
			set {
				mType = value;
			}
		}
	}
	
	/// <summary>
	/// Parent is a plain integer; no code here links a keyword to its parent object or checks for
	/// cycles.
	/// </summary>
	public class AccessKeyword
	{
		private int mID;
		private string mName;
		private int mParent;
		private int mStyle;
		private int mScript;
		private int mAuto;
		private int mAutorelation;
		public int ID {
			get {
				return mID;
			}
			set {
				mID = value;
			}
		}
		public string Name {
			get {
				return mName;
			}
			set {
				mName = value;
			}
		}
		public int Parent {
			get {
				return mParent;
			}
			set {
				mParent = value;
			}
		}
		public int Script {
			get {
				return mScript;
			}
			set {
				mScript = value;
			}
		}
		public int Style {
			get {
				return mStyle;
			}
			set {
				mStyle = value;
			}
		}
		public int Auto {
			get {
				return mAuto;
			}
			set {
				mAuto = value;
			}
		}
		public int Autorelation {
			get {
				return mAutorelation;
			}
			set {
				mAutorelation = value;
			}
		}
	}
	
	/// <summary>
	/// Tag and OriginalTag are separate fields; nothing here copies one into the other, so each
	/// must be set on its own.
	/// </summary>
	public class AccessLink
	{
		private int mID;
		private int mTopicID;
		private int mStyle;
		private string mText;
		private int mGoto;
		private int mStatus;
		private string mAutolink;
		private int mWindow;
		private string mTag;
		private string mAnchor;
		private int mDocument;
		private string mOriginalTag;
		public int ID {
			get {
				return mID;
			}
			set {
				mID = value;
			}
		}
		public int TopicID {
			get {
				return mTopicID;
			}
			set {
				mTopicID = value;
			}
		}
		public int Style {
			get {
				return mStyle;
			}
			set {
				mStyle = value;
			}
		}
		public string Text {
			get {
				return mText;
			}
			set {
				mText = value;
			}
		}
		public int Goto {
			get {
				return mGoto;
			}
			set {
				mGoto = value;
			}
		}
		public int Status {
			get {
				return mStatus;
			}
			set {
				mStatus = value;
			}
		}
		public string Autolink {
			get {
				return mAutolink;
			}
			set {
				mAutolink = value;
			}
		}
		public int Window {
			get {
				return mWindow;
			}
			set {
				mWindow = value;
			}
		}
		public string Tag {
			get {
				return mTag;
			}
			set {
				mTag = value;
			}
		}
		public string Anchor {
			get {
				return mAnchor;
			}
			set {
				mAnchor = value;
			}
		}
		public int Document {
			get {
				return mDocument;
			}
			set {
				mDocument = value;
			}
		}
		public string OriginalTag {
			get {
				return mOriginalTag;
			}
			set {
				mOriginalTag = value;
			}
		}
	}
	
	public class AccessProperty
	{
		private int mID;
		private string mName;
		private string mValue;
		public int ID {
			get {
				return mID;
			}
			set {
				mID = value;
			}
		}
		public string Name {
			get {
				return mName;
			}
			set {
				mName = value;
			}
		}
		public string Value {
			get {
				return mValue;
			}
			set {
				mValue = value;
			}
		}
	}
	
	public class AccessTargetType
	{
		private int mID;
		private string mName;
		private int mType;
		private string mDir;
		private bool mDirty;
		public int ID {
			get {
				return mID;
			}
			set {
				mID = value;
			}
		}
		public string Name {
			get {
				return mName;
			}
			set {
				mName = value;
			}
		}
		public int Type {
			get {
				return mType;
			}
			set {
				mType = value;
			}
		}
		public string Dir {
			get {
				return mDir;
			}
			set {
				mDir = value;
			}
		}
		public bool Dirty {
			get {
				return mDirty;
			}
			set {
				mDirty = value;
			}
		}
	}
	
	/// <summary>
	/// TOC node that holds its own children in Subtopics; Parent and Previous are plain integers,
	/// not updated when nodes are added to a list.
	/// </summary>
	public class AccessTOCTopic
	{
		private int mID;
		private int mTopic;
		private int mParent;
		private int mPrevious;
		private string mAlias;
		private bool mBook;
		private int mTarget;
		/// <summary>
		/// Starts false and changes only when a caller sets it; nothing in this class reads it.
		/// </summary>
		private bool mProcessed;
		/// <summary>
		/// Initialised to an empty list so callers can add children at once without a null check.
		/// </summary>
		private System.Collections.Generic.List<AccessTOCTopic> mSubtopics = new List<AccessTOCTopic>();
		public int ID {
			get {
				return mID;
			}
			set {
				mID = value;
			}
		}
		public int TopicID {
			get {
				return mTopic;
			}
			set {
				mTopic = value;
			}
		}
		public int Parent {
			get {
				return mParent;
			}
			set {
				mParent = value;
			}
		}
		public int Previous {
			get {
				return mPrevious;
			}
			set {
				mPrevious = value;
			}
		}
		public string Alias {
			get {
				return mAlias;
			}
			set {
				mAlias = value;
			}
		}
		public bool Book {
			get {
				return mBook;
			}
			set {
				mBook = value;
			}
		}
		public int TargetID {
			get {
				return mTarget;
			}
			set {
				mTarget = value;
			}
		}
		/// <summary>
		/// The setter replaces the whole list, including with null, and the getter returns the same
		/// list object, so changes through it reach this node directly.
		/// </summary>
		public System.Collections.Generic.List<AccessTOCTopic> Subtopics {
			get {
				return mSubtopics;
			}
			set {
				mSubtopics = value;
			}
		}
		public bool Processed {
			get {
				return mProcessed;
			}
			set {
				mProcessed = value;
			}
		}
	}

	/// <summary>
	/// Topic node with its own child list; it is a separate type from TOCTopic and Topic, and
	/// nothing converts between them.
	/// </summary>
	public class AccessTopic
	{
		private int mID;
		private string mTitle;
		private int mTopicFileID;
		private string mAsciiName;
		private string mUrl;
		private bool mProcessed;
		/// <summary>
		/// Starts as an empty list, so Subtopics.Add works on a new instance; assigning null
		/// through the setter removes that guarantee.
		/// </summary>
		private System.Collections.Generic.List<AccessTopic> mSubtopics = new List<AccessTopic>();
		public int ID {
			get {
				return mID;
			}
			set {
				mID = value;
			}
		}
		public string Title {
			get {
				return mTitle;
			}
			set {
				mTitle = value;
			}
		}
		public int TopicFileID {
			get {
				return mTopicFileID;
			}
			set {
				mTopicFileID = value;
			}
		}
		public string AsciiName {
			get {
				return mAsciiName;
			}
			set {
				mAsciiName = value;
			}
		}
		public string Url {
			get {
				return mUrl;
			}
			set {
				mUrl = value;
			}
		}
		public System.Collections.Generic.List<AccessTopic> Subtopics {
			get {
				return mSubtopics;
			}
			set {
				mSubtopics = value;
			}
		}
		public bool Processed {
			get {
				return mProcessed;
			}
			set {
				mProcessed = value;
			}
		}
	}
	
	/// <summary>
	/// DateTimeType and DateTimeFormat start null and change only when Properties is assigned; no
	/// other member writes them.
	/// </summary>
	public class AccessVariable
	{
		private int mID;
		private string mName;
		private string mText;
		private string mCondition;
		private int mType;
		private string mProperties;
		private string mDateTimeType;
		private string mDateTimeFormat;
		public int ID {
			get {
				return mID;
			}
			set {
				mID = value;
			}
		}
		public string Name {
			get {
				return mName;
			}
			set {
				mName = value;
			}
		}
		public string Text {
			get {
				return mText;
			}
			set {
				mText = value;
			}
		}
		public string Condition {
			get {
				return mCondition;
			}
			set {
				mCondition = value;
			}
		}
		public int Type {
			get {
				return mType;
			}
			set {
				mType = value;
			}
		}
		/// <summary>
		/// Assigning this also recomputes DateTimeType and DateTimeFormat. A null assignment
		/// throws.
		/// </summary>
		public string Properties {
			get {
				return mProperties;
			}
			set {
				mProperties = value;
				SetDateTimeProperties();
			}
		}
		/// <summary>
		/// Read-only: its value comes only from parsing Properties and cannot be set directly.
		/// </summary>
		public string DateTimeType {
			get { return mDateTimeType; }
		}
		public string DateTimeFormat {
			get { return mDateTimeFormat; }
		}
		/// <summary>
		/// Fields are written only when a matching entry appears and are never reset first, so
		/// assigning Properties without an event entry keeps the earlier DateTimeType. When entries
		/// repeat, the last one wins.
		/// </summary>
		private void SetDateTimeProperties()
		{
			// Entries are split on commas and empty pieces are dropped, so "event:1,,mask:yyyy"
			// yields two entries. A space after a comma stays in the next entry and blocks its
			// name match.
			string[] entries = mProperties.Split(new char[] {','}, System.StringSplitOptions.RemoveEmptyEntries);
			foreach(string entry in entries)
			{
				// Colons inside a value add parts, so "mask:HH:mm" splits into three parts and
				// skips this branch, falling through to the mask check below.
				string[] parts = entry.Split(new char[]{':'}, System.StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 2)
				{
					string name = parts[0];
					string value = parts[1];
					// Name and value matching are exact and case-sensitive. Example: "event:1"
					// sets DateTimeType to "DateTimeFileSaved", while "Event:1" or "event:01"
					// leaves it unchanged.
					if (name == "event")
					{
						if (value == "0")
						{
							mDateTimeType = "DateTimeFileCreated";
							continue;
						}
						if (value == "1")
						{
							mDateTimeType = "DateTimeFileSaved";
							continue;
						}
						if (value == "2")
						{
							mDateTimeType = "DateTime";
							continue;
						}
						//otherwise nothing
						continue;
					}
				}
				// Also reached by two-part entries with a name other than event, so "mask:yyyy"
				// arrives here as well as "mask:HH:mm".
				if (entry.StartsWith("mask:"))
				{
					// Replace removes every occurrence of "mask:" in the entry, not only the
					// first. Example: "event:2,mask:dd/MM/yyyy" leaves DateTimeType "DateTime" and
					// DateTimeFormat "dd/MM/yyyy".
					mDateTimeFormat = entry.Replace("mask:", string.Empty);
				}
			}
		}
	}

	/// <summary>
	/// Topic record in which every setting is a plain integer or string; unlike AccessTopic it
	/// holds no child list, so any nesting has to be built from Parent by other code.
	/// </summary>
	public class Topic
	{
		private int mID;
		private string mTitle;
		private int mFile;
		private int mStyle;
		private int mOrder;
		private int mAutoJump;
		private int mAutoKeyword;
		private int mContentsOnly;
		private int mParent;
		private int mDocStyle;
		private string mAsciiName;
		private int mAsciiNameAuto;
		private int mAutoID;
		private int mXmlSeparation;
		private string mUrl;
		private int mUrlAuto;
		private int mGuid;
		public int ID {
			get {
				return mID;
			}
			set {
				mID = value;
			}
		}
		public string Title {
			get {
				return mTitle;
			}
			set {
				mTitle = value;
			}
		}
		public int File {
			get {
				return mFile;
			}
			set {
				mFile = value;
			}
		}
		public int Style {
			get {
				return mStyle;
			}
			set {
				mStyle = value;
			}
		}
		public int Order {
			get {
				return mOrder;
			}
			set {
				mOrder = value;
			}
		}
		public int AutoJump {
			get {
				return mAutoJump;
			}
			set {
				mAutoJump = value;
			}
		}
		public int AutoKeyword {
			get {
				return mAutoKeyword;
			}
			set {
				mAutoKeyword = value;
			}
		}
		public int ContentsOnly {
			get {
				return mContentsOnly;
			}
			set {
				mContentsOnly = value;
			}
		}
		public int Parent {
			get {
				return mParent;
			}
			set {
				mParent = value;
			}
		}
		public int DocStyle {
			get {
				return mDocStyle;
			}
			set {
				mDocStyle = value;
			}
		}
		public string AsciiName {
			get {
				return mAsciiName;
			}
			set {
				mAsciiName = value;
			}
		}
		public int AsciiNameAuto {
			get {
				return mAsciiNameAuto;
			}
			set {
				mAsciiNameAuto = value;
			}
		}
		public int AutoID {
			get {
				return mAutoID;
			}
			set {
				mAutoID = value;
			}
		}
		public int XmlSeparation {
			get {
				return mXmlSeparation;
			}
			set {
				mXmlSeparation = value;
			}
		}
		public string Url {
			get {
				return mUrl;
			}
			set {
				mUrl = value;
			}
		}
		public int UrlAuto {
			get {
				return mUrlAuto;
			}
			set {
				mUrlAuto = value;
			}
		}
		public int Guid {
			get {
				return mGuid;
			}
			set {
				mGuid = value;
			}
		}
	}
}
