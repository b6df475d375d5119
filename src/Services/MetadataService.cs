namespace act.web.api.Services
{

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Reflection;
	using System.Web.Http.ModelBinding;
	using Act.Framework;
	using Act.Framework.CustomEntities;
	using Act.Framework.Database;
	using Act.Framework.MetaData;
	using Act.Framework.PickLists;
	using Act.SDK.Mapping;
	using Act.SDK.Mapping.Converters;
	using Act.SDK.Mapping.Exceptions;
	using Act.SDK.Mapping.Extensions;
	using api.models.MetaData;
	using api.models.MetaData.Picklists;
	using api.models.MetaData.Schema;
	using api.models.MetaData.TypeCodes;
	using log4net;
	using Microsoft.AspNet.OData.Query;
	using Framework = Act.Framework;
	using AccessType = api.models.MetaData.Schema.AccessType;
	using Column = api.models.MetaData.Schema.Column;
	using CreateDropDownList = api.models.MetaData.Picklists.CreateDropDownList;
	using DropDownList = api.models.MetaData.Picklists.DropDownList;
	using DropDownPickListItem = api.models.MetaData.Picklists.DropDownPickListItem;
	using Entity = api.models.MetaData.Schema.Entity;
	using FieldDataTypes = api.models.MetaData.Schema.FieldDataTypes;
	using NewColumn = api.models.MetaData.Schema.NewColumn;
	using PickList = api.models.MetaData.Picklists.PickList;

	/// <summary>
	///     MetadataService class that interfaces the Act! API to the Act! framework for handling schema and metadata
	///     information.
	/// </summary>
	public class MetadataService : IMetadataService
	{
		private readonly ILog log;

		/// <summary>
		///     Initializes a new instance of the <see cref="MetadataService" /> class.
		/// </summary>
		public MetadataService(ILog logger)
		{
			this.log = logger;
		}

		#region Write methods

		/// <summary>
		///     Create or update a field descriptor
		/// </summary>
		/// <param name="entityName">Entity name</param>
		/// <param name="column">Column attributes</param>
		/// <param name="framework">Framework context</param>
		private static FieldDescriptor CreateFieldDescriptor(string entityName, NewColumn column, ActFramework framework)
		{
			RecordType entityType = (RecordType)Enum.Parse(typeof(RecordType), entityName);

			FieldDescriptor fieldDescriptor = new FieldDescriptor(column.Name, entityType, column.DataType)
				{
					AllowEmpty = column.IsAllowBlank ?? false,
					IsPrimary = column.IsPrimary ?? false,
					IsTracked = column.IsTracked ?? false,
				};

			if (column.DefaultValue != null)
			{
				fieldDescriptor.Attributes[FieldProperty.DefaultValue] = SetDefaultValue(column.DataType, column.DefaultValue);
			}

			// A mask is applied only to character types and is ignored for others.
			if (column.FieldFormat != null && IsCharacterField(column.DataType))
			{
				fieldDescriptor.Attributes[FieldProperty.Mask] = new MaskAttribute(column.FieldFormat);
			}

			if (column.Length != null)
			{
				fieldDescriptor.Attributes[FieldProperty.Length] = new LengthAttribute(column.Length.Value);
			}

			if (column.DataType == FieldDataType.Decimal || column.DataType == FieldDataType.Money)
			{
				fieldDescriptor.Attributes[FieldProperty.DecimalPrecision] = SetDecimalPrecision(column.DataType, column.Precision, column.Scale);
			}


			// When Type is Calculated, column.Calculated must be non-null. A calculated field is
			// read-only and takes its data type from Calculated.FieldType, not from DataType.
			if (column.Type == FieldDataTypes.Calculated && column.Calculated.Formula != null)
			{
				fieldDescriptor.IsCalculated = true;
				fieldDescriptor.SetValidAccessLevels(Framework.MetaData.Column.ValidAccessType.Read);
				fieldDescriptor.ColumnCalDefinition = column.Calculated.Formula;
				// Calculated field type names must match FieldDataType names exactly, or
				// Enum.Parse throws.
				fieldDescriptor.SetFieldType((FieldDataType)Enum.Parse(typeof(FieldDataType), column.Calculated.FieldType.ToString()));
				if (column.Calculated.FieldType == api.models.MetaData.Schema.CalculatedFieldTypes.Money)
				{
					// This replaces any precision set above. Convert.ToInt32 of a null scale gives
					// 0, so scale 2 gives (28, 2) and no scale gives (30, 0).
					fieldDescriptor.Attributes[FieldProperty.DecimalPrecision] = new DecimalPrecisionAttribute(30 - Convert.ToInt32(column.Scale), Convert.ToInt32(column.Scale));
				}

				fieldDescriptor.ColumnCalDisplay = column.Calculated.Fields;

			}

			ApplyTriggers(column.Type, fieldDescriptor, column);

			if (column.Picklist != null)
			{
				if (column.Picklist.Id != Guid.Empty || column.Picklist.Name != null)
				{
					// A null Id looks the picklist up by name; otherwise the Id wins and Name is
					// ignored.
					var picklist = column.Picklist.Id == null
						               ? framework.PickLists.GetPickListByName(column.Picklist.Name)
						               : framework.PickLists.GetPickList(column.Picklist.Id.Value);

					if (picklist != null)
					{
						// A picklist that is not found, or whose type this field can't bind to, is
						// skipped without error. The field is then saved with no picklist.
						if (fieldDescriptor.CanBindTo(picklist.Type))
						{
							var islimittolist = column.Picklist.IsLimitToList ?? false;
							var ismultiselect = column.Picklist.IsMultiSelect ?? false;
							var istypeahead = column.Picklist.IsTypeAhead ?? false;
							var showdescription = column.Picklist.ShowDescription ?? false;

							fieldDescriptor.Attributes[FieldProperty.PickList] =
								new PickListAttribute(picklist, islimittolist, ismultiselect, istypeahead, showdescription);
						}
					}
				}
			}

			return fieldDescriptor;
		}

		private static void ApplyTriggers(FieldDataTypes fieldType, FieldDescriptor fieldDescriptor, NewColumn column)
		{
			switch (fieldType)
			{
				case FieldDataTypes.Lookup:
				case FieldDataTypes.PickListString:
				case FieldDataTypes.PickListNumber:
					SetTriggers(fieldDescriptor, FieldProperty.ChangeAction, column.ChangeEvent);
					break;
				case FieldDataTypes.Calculated:
					break;
				default:
					SetTriggers(fieldDescriptor, FieldProperty.ChangeAction, column.ChangeEvent);
					SetTriggers(fieldDescriptor, FieldProperty.FocusAction, column.EnterEvent);
					SetTriggers(fieldDescriptor, FieldProperty.LostFocusAction, column.LeaveEvent);
					break;
			}
		}

		private static bool IsCharacterField(FieldDataType fieldType)
		{
			switch (fieldType)
			{
				case FieldDataType.String:
				case FieldDataType.Memo:
				case FieldDataType.Twitter:
				case FieldDataType.Url: return true;
				default: return false;
			}
		}

		private static DecimalPrecisionAttribute SetDecimalPrecision(FieldDataType datatype, int? precision, int? scale)
		{
			var defaultScale = datatype == FieldDataType.Money ? 2 : 5;
			// The first argument is precision minus scale, taken as an absolute value. Missing
			// values default to precision 18 and scale 2 for Money or 5 for Decimal. For example,
			// Money with nothing given gives (16, 2), Decimal gives (13, 5), and precision 4 with
			// scale 6 gives (2, 6).
			return new DecimalPrecisionAttribute(Math.Abs((precision ?? 18) - (scale ?? defaultScale)), scale ?? defaultScale);
		}

		private static DefaultValueAttribute SetDefaultValue(FieldDataType datatype, string defaultValue)
		{
			// Date, number and bit types convert the string to a typed value. Every other type
			// keeps the raw string.
			switch (datatype)
			{
				case FieldDataType.Date:
				case FieldDataType.Time:
				case FieldDataType.TimeStamp:
				case FieldDataType.DateTime:
					return new DefaultValueAttribute(defaultValue.ConvertTo(DateTime.MinValue));
				case FieldDataType.Decimal:
				case FieldDataType.Money:
					return new DefaultValueAttribute(defaultValue.ConvertTo(0.0m));
				case FieldDataType.Int:
					return new DefaultValueAttribute(defaultValue.ConvertTo(0));
				case FieldDataType.Bit:
					return new DefaultValueAttribute(defaultValue.ConvertTo(false));
				default:
					return new DefaultValueAttribute(defaultValue);
			}
		}

		private static void SetTriggers(FieldDescriptor fieldDescriptor, FieldProperty property, string value)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(value))
				{
					value = "None://";
				}

				var strings = value.Split(Convert.ToChar(":"));
				TriggerType type = (TriggerType)Enum.Parse(typeof(TriggerType), strings[0]);
				string param = strings[1].Substring(2);

				switch (property)
				{
					case FieldProperty.ChangeAction:
						fieldDescriptor.Attributes[property] = new ChangeAttribute(type, param);
						break;
					case FieldProperty.FocusAction:
						fieldDescriptor.Attributes[property] = new FocusAttribute(type, param);
						break;
					case FieldProperty.LostFocusAction:
						fieldDescriptor.Attributes[property] = new LostFocusAttribute(type, param);
						break;
				}
			}
			catch
			{
				// Any failure here is reported as this FormatException and the inner exception is
				// dropped: an unknown type name, a missing colon, or a second part shorter than
				// two characters.
				throw new FormatException(
					"Unable to set trigger:  Uses one of these formats: ActivitySeries://00000000-0000-0000-0000-000000000000, None://, or just leave it null.");
			}
		}

		private FieldDescriptor UpdateFieldDescriptor(Column column, ActFramework framework)
		{
			string recordType = GetNameFromRecordType(column.RecordType);

			var descriptor =
				GetEntityDescriptors(null, framework).FirstOrDefault(d => d.Name.Equals(recordType, StringComparison.CurrentCultureIgnoreCase));
			var fieldDescriptor = this.GetFieldDescriptors(column.Id, descriptor, false, framework).FirstOrDefault();

			if (fieldDescriptor != null)
			{
				fieldDescriptor.Name = column.DisplayName;
				fieldDescriptor.AllowEmpty = column.IsAllowBlank;
				fieldDescriptor.IsPrimary = column.IsPrimary;
				fieldDescriptor.IsTracked = column.IsTracked;

				// Only attributes the field already has are updated. A field created without a
				// default value, mask or length does not gain one here.
				if (fieldDescriptor.Attributes.Contains(FieldProperty.DefaultValue))
				{
					fieldDescriptor.Attributes[FieldProperty.DefaultValue] =
						SetDefaultValue((FieldDataType)Enum.Parse(typeof(FieldDataType), column.Type), column.DefaultValue);
				}

				if (fieldDescriptor.Attributes.Contains(FieldProperty.Mask))
				{
					// A blank format clears the mask by storing an empty one.
					fieldDescriptor.Attributes[FieldProperty.Mask] = !string.IsNullOrWhiteSpace(column.FieldFormat)
						                                                 ? new MaskAttribute(column.FieldFormat)
						                                                 : new MaskAttribute(string.Empty);
				}

				if (fieldDescriptor.Attributes.Contains(FieldProperty.Length))
				{
					fieldDescriptor.Attributes[FieldProperty.Length] = new LengthAttribute(column.Length.Value);
				}

				if (string.Equals(column.Type, FieldDataType.Decimal.ToString(), StringComparison.CurrentCultureIgnoreCase) ||
				    string.Equals(column.Type, FieldDataType.Money.ToString(), StringComparison.CurrentCultureIgnoreCase))
				{
					// The column's Length is passed as the total precision here. Length and Scale
					// must both be non-null, or .Value throws.
					fieldDescriptor.Attributes[FieldProperty.DecimalPrecision] = SetDecimalPrecision(
						(FieldDataType)Enum.Parse(typeof(FieldDataType), column.Type),
						column.Length.Value,
						column.Scale.Value);
				}

				// The parsed column type selects which triggers are rewritten. Parsing column.Type
				// throws if it is not a FieldDataTypes name.
				ApplyTriggers((FieldDataTypes)Enum.Parse(typeof(FieldDataTypes), column.Type),
				              fieldDescriptor,
				              new NewColumn
					              {
						              Type = (FieldDataTypes)Enum.Parse(typeof(FieldDataTypes), column.Type),
						              ChangeEvent = column.ChangeEvent,
						              EnterEvent = column.EnterEvent,
						              LeaveEvent = column.LeaveEvent
					              });

				if (column.Picklist != null)
				{
					if (column.Picklist.Id != Guid.Empty || column.Picklist.Name != null)
					{
						// Update resolves the picklist by Id only; unlike create, Name is not used
						// for the lookup.
						var picklist = framework.PickLists.GetPickList(column.Picklist.Id);

						if (picklist != null)
						{
							if (fieldDescriptor.CanBindTo(picklist.Type))
							{
								var islimittolist = column.Picklist.IsLimitToList;
								var ismultiselect = column.Picklist.IsMultiSelect;
								var istypeahead = column.Picklist.IsTypeAhead;
								var showdescription = column.Picklist.ShowDescription;

								fieldDescriptor.Attributes[FieldProperty.PickList] =
									new PickListAttribute(picklist, islimittolist, ismultiselect, istypeahead, showdescription);
							}
						}
					}
				}

				// A null picklist in the request clears the binding. A non-null picklist that
				// can't be found or bound leaves the old binding in place.
				if (column.Picklist == null && fieldDescriptor.Attributes[FieldProperty.PickList] != null)
				{
					// Remove the picklist
					fieldDescriptor.Attributes[FieldProperty.PickList] = PickListAttribute.None;
				}
			}

			return fieldDescriptor;
		}

		#endregion

		#region Read methods

		private static IEnumerable<PickList> AppendFieldsToPicklist(
			ActFramework framework,
			IDictionary<Type, Mapper> mappers,
			IEnumerable<ColumnBindings> fields)
		{
			var modelFields = new List<PickList>();

			foreach (ColumnBindings field in fields)
			{
				// Each picklist appears once. The RecordType comes from the first binding seen,
				// and all bindings with that picklist Id are attached to it.
				if (!modelFields.Exists(p => p.Id == field.PicklistId))
				{
					var picklist = framework.PickLists.GetPickList(field.PicklistId);

					var modelField = mappers[typeof(PickList)]
						.MapFromWithoutCustomFields<PickList, BaseFrameworkMutableEntity<Framework.PickLists.PickList>, Framework.PickLists.PickList>(
							new FrameworkEntity<Framework.PickLists.PickList>(picklist));

					modelField.Fields.AddRange(fields.Where(c => modelField.Id == c.PicklistId));
					modelField.RecordType = field.RecordType;
					modelFields.Add(modelField);
				}
			}

			return modelFields;
		}

		private static IEnumerable<ColumnBindings> GetColumnBindings(ActFramework framework, IDictionary<Type, Mapper> mappers, IEnumerable<FieldDescriptor> fieldDescriptors)
		{
			var columnBindings = new List<ColumnBindings>();

			foreach (var descriptor in fieldDescriptors)
			{
				var table = framework.SchemaMetaData.TableByName[descriptor.TableName] as Table;

				if (table != null)
				{
					var recordType = GetRecordType(descriptor.EntityName);
					var column = table.ColumnByName[descriptor.ColumnName] as Framework.MetaData.Column;

					// Only columns that have a picklist produce a binding.
					if (column != null && column.HasPickList)
					{
						columnBindings.Add(MapColumnBindingProperties(recordType, column, mappers));
					}
				}
			}

			return columnBindings;
		}

		private static Framework.MetaData.Column GetDomainColumn(ActFramework framework, FieldDescriptor fieldDescriptor)
		{
			Table table = framework.SchemaMetaData.TableByName[fieldDescriptor.TableName] as Table;

			if (table != null)
			{
				GetRecordType(fieldDescriptor.EntityName);
				Framework.MetaData.Column column = table.ColumnByName[fieldDescriptor.ColumnName] as Framework.MetaData.Column;

				return column;
			}

			return null;
		}

		private IEnumerable<Column> GetColumns(Guid? id, bool isVisible, ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			List<Column> modelFields = new List<Column>();

			IEnumerable<CustomEntityDescriptor> entities = GetEntityDescriptors(null, framework);

			foreach (var entity in entities)
			{
				modelFields.AddRange(this.GetColumns(id, entity.Name, isVisible, framework, mappers));
			}

			return modelFields;
		}

		private IEnumerable<Column> GetColumns(Guid? id, string entityName, bool isVisible, ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			string recordType = GetNameFromRecordType(GetRecordType(entityName));
			var descriptor =
				GetEntityDescriptors(null, framework).FirstOrDefault(d => d.Name.Equals(recordType, StringComparison.CurrentCultureIgnoreCase));
			var fieldDescriptors = this.GetFieldDescriptors(id, descriptor, isVisible, framework);

			if (fieldDescriptors == null)
			{
				return new List<Column>();
			}

			IReadOnlyDictionary<string, string> modelProperties = ModelInfo.GetProperties(recordType);

			return GetColumns(framework, modelProperties, mappers, fieldDescriptors);
		}

		private IEnumerable<Column> GetColumns(string name, string entityName, bool isVisible, ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			string recordType = GetNameFromRecordType(GetRecordType(entityName));
			var descriptor =
				GetEntityDescriptors(null, framework).FirstOrDefault(d => d.Name.Equals(recordType, StringComparison.CurrentCultureIgnoreCase));
			var fieldDescriptors = this.GetFieldDescriptors(name, descriptor, isVisible, framework);

			if (fieldDescriptors == null)
			{
				return new List<Column>();
			}

			IReadOnlyDictionary<string, string> modelProperties = ModelInfo.GetProperties(recordType);

			return GetColumns(framework, modelProperties, mappers, fieldDescriptors);
		}

		private static IEnumerable<Column> GetColumns(
			ActFramework framework,
			IReadOnlyDictionary<string, string> modelProperties,
			IDictionary<Type, Mapper> mappers,
			IEnumerable<Framework.Database.FieldDescriptor> fieldDescriptors)
		{
			List<Column> columns = new List<Column>();
			foreach (var fieldDescriptor in fieldDescriptors)
			{
				if (fieldDescriptor.Alias != null)
				{
					// A known alias maps to its model property name. Other fields become
					// "customFields/" plus the patched, lower-cased alias.
					string modelName = modelProperties.ContainsKey(fieldDescriptor.Alias) ? modelProperties[fieldDescriptor.Alias] : "customFields/" + fieldDescriptor.Alias.PatchAlias().ToLower();
					Table table = framework.SchemaMetaData.TableByName[fieldDescriptor.TableName] as Table;
					if (table != null)
					{
						// The Opportunity referredBy property is exposed under the name "source".
						if (fieldDescriptor.EntityName == "Opportunity" && modelName == "referredBy")
						{
							modelName = "source";
						}
						Column column = MapColumnProperties(table, fieldDescriptor, modelName, mappers);
						if (column != null)
						{
							column.Type = GetColumnTypes(column.Type);
							columns.Add(column);
						}
					}
				}
			}

			return columns;
		}

		private static string GetColumnTypes(string type)
		{
			// Display type names become identifier-style names. For example, "Annual Event" gives
			// "AnnualEvent", "URL Address" gives "Url" and "Yes/No" gives "YesNo".
			switch (type)
			{
				case "Annual Event":
				case "Initial Caps":
				return type.Replace(" ", "");
				case "Datetime":
				return "DateTime";
				case "URL Address":
				return "Url";
				case "Yes/No":
				return "YesNo";
				default:
				return type;
			}
		}

		private static IEnumerable<CustomEntityDescriptor> GetEntityDescriptors(Framework.MetaData.Entity parentEntity, ActFramework framework)
		{
			var entities = new List<CustomEntityDescriptor>(framework.SchemaMetaData.EntityByName.Count);
			IDictionaryEnumerator enumerator = framework.SchemaMetaData.EntityByName.GetEnumerator();

			while (enumerator.MoveNext())
			{
				DictionaryEntry current = (DictionaryEntry)enumerator.Current;
				Framework.MetaData.Entity entity = current.Value as Framework.MetaData.Entity;

				if (entity != null)
				{
					// A null parent returns every entity; otherwise only children of parentEntity
					// are returned.
					if (parentEntity == null || entity.IsParentEntity(parentEntity))
					{
						// CustomEntityDescriptor is built through its non-public constructor
						// taking (SchemaMetaData, entity name). If that signature changes, this
						// throws at runtime rather than at compile time.
						var customEntityDescriptor = Activator.CreateInstance(
							typeof(CustomEntityDescriptor),
							BindingFlags.Instance | BindingFlags.NonPublic,
							null,
							new object[] { framework.SchemaMetaData, entity.Name },
							null) as CustomEntityDescriptor;
						entities.Add(customEntityDescriptor);
					}
				}
			}

			return entities;
		}

		private IEnumerable<Framework.Database.FieldDescriptor> GetFieldDescriptors(Guid? id, CustomEntityDescriptor descriptor, bool isVisible, ActFramework framework)
		{
			// isVisible true lists fields with read access and false with write access. Create,
			// update and delete all read back with write access.
			FieldDescriptorAccess access = isVisible ? FieldDescriptorAccess.Read : FieldDescriptorAccess.Write;

			if (descriptor == null)
			{
				// A missing entity gives an empty sequence, but a failing custom-entity lookup
				// gives null, so callers must handle both.
				return new List<Framework.Database.FieldDescriptor>().ToArray();
			}

			string recordTypeString = GetRecordType(descriptor.Name);

			// Built-in record types use the RecordType overload, and other entities fall back to
			// the descriptor overload.
			if (Enum.IsDefined(typeof(RecordType), recordTypeString))
			{
				var enumValue = (RecordType)Enum.Parse(typeof(RecordType), recordTypeString);
				return framework.Fields.GetFields(enumValue, access).Cast<Framework.Database.FieldDescriptor>().
								Where(f => (id == null || f.Id == id) && f.Alias != null);
			}

			try
			{
				// Cast and Where are deferred, so this catch only covers exceptions from GetFields
				// itself, not from later enumeration.
				return framework.Fields.GetFields(descriptor, access).Cast<Framework.Database.FieldDescriptor>().
								 Where(f => (id == null || f.Id == id) && f.Alias != null);
			}
			catch
			{
				this.log.ErrorFormat("Unable to find field descriptor {0}", descriptor.Name);
			}

			return null;
		}

		private IEnumerable<Framework.Database.FieldDescriptor> GetFieldDescriptors(string name, CustomEntityDescriptor descriptor, bool isVisible, ActFramework framework)
		{
			FieldDescriptorAccess access = isVisible ? FieldDescriptorAccess.Read : FieldDescriptorAccess.Write;

			if (descriptor == null)
			{
				return new List<Framework.Database.FieldDescriptor>().ToArray();
			}

			string recordTypeString = GetRecordType(descriptor.Name);

			if (Enum.IsDefined(typeof(RecordType), recordTypeString))
			{
				var enumValue = (RecordType)Enum.Parse(typeof(RecordType), recordTypeString);
				return framework.Fields.GetFields(enumValue, access).Cast<Framework.Database.FieldDescriptor>().
								Where(f => (name == null || f.Name == name) && f.Alias != null);
			}

			try
			{
				return framework.Fields.GetFields(descriptor, access).Cast<Framework.Database.FieldDescriptor>().
								 Where(f => (name == null || f.Name == name) && f.Alias != null);
			}
			catch
			{
				this.log.ErrorFormat("Unable to find field descriptor {0}", descriptor.Name);
			}

			return null;
		}

		private static string GetRecordType(string name)
		{
			// Matching is case-insensitive. Plural table names map to singular record types, and
			// both "products" and "product_service" map to "Product". Other names are title-cased
			// with the current culture, so "contact" and "Contact" both give "Contact".
			string str = name.ToLower();
			switch (str)
			{
				case "contacts":
				return "Contact";
				case "companies":
				return "Company";
				case "groups":
				return "Group";
				case "opportunities":
				return "Opportunity";
				case "products":
				return "Product";
				case "product_service":
				return "Product";
				case "campaign_results":
				return "Campaign";
				default:
				return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(str);
			}
		}

		private static string GetNameFromRecordType(string recordType)
		{
			// This inverts GetRecordType only for Product and Campaign; other names pass through
			// unchanged.
			switch (recordType)
			{
				case "Product":
				return "product_service";
				case "Campaign":
				return "campaign_results";
				default:
				return recordType;
			}
		}

		private static Column MapColumnProperties(
			Table table,
			Framework.Database.FieldDescriptor descriptor,
			string modelName,
			IDictionary<Type, Mapper> mappers)
		{
			Framework.MetaData.Column column = table.ColumnByName[descriptor.ColumnName] as Framework.MetaData.Column;

			if (column == null)
			{
				return null;
			}

			var modelColumn = mappers[typeof(Column)]
				.MapFromWithoutCustomFields<Column, BaseFrameworkMutableEntity<Framework.MetaData.Column>, Framework.MetaData.Column>(
					new FrameworkEntity<Framework.MetaData.Column>(column));

			modelColumn.Name = modelName;
			// Spaces become underscores, hyphens are removed and the result is upper-cased, so
			// "E-mail Address" gives "EMAIL_ADDRESS".
			modelColumn.AliasName = modelColumn.AliasName.Replace(" ", "_").Replace("-", string.Empty).ToUpper();
			modelColumn.TableName = table.Name;
			modelColumn.ColumnName = column.Name;
			modelColumn.IsDefinedField = column.IsDefinedField;
			modelColumn.IsDisplayed = column.IsDisplayed;
			modelColumn.IsProtected = column.IsProtected;
			modelColumn.Type = column.DataType.ActDataType;
			modelColumn.IsNullable = column.DataType.IsNullable;
			modelColumn.RecordType = GetRecordType(descriptor.EntityName);
			modelColumn.ColumnType = column.ColumnType.ToString();
			modelColumn.IsVirtual = descriptor.IsVirtual;

			// Set Real lengths up
			modelColumn.Length = SetRealLength(column);

			if (column.HasPickList)
			{
				modelColumn.Picklist = mappers[typeof(PickListInfo)]
					.MapFromWithoutCustomFields<PickListInfo, BaseFrameworkMutableEntity<Framework.MetaData.Column.PickListInfo>, Framework.MetaData.Column.PickListInfo>(
						new FrameworkEntity<Framework.MetaData.Column.PickListInfo>(column.PickList));
			}

			return modelColumn;
		}

		/// <summary>
		///     Sets the length to what Act! says is the real length for a particular field.
		/// </summary>
		/// <param name="column">The column.</param>
		/// <returns>ushort.</returns>
		private static ushort SetRealLength(Framework.MetaData.Column column)
		{
			// Address-domain columns that report length 0 are given 450. Every other column keeps
			// its stored length, including 0.
			if (column.Length == 0)
			{
				Framework.MetaData.DomainEnum enumVar = column.DataType.DomainEnum;

				if (enumVar == Framework.MetaData.DomainEnum.Address)
				{
					return 450;
				}
			}

			return column.Length;
		}


		private static ColumnBindings MapColumnBindingProperties(string recordType, Framework.MetaData.Column column, IDictionary<Type, Mapper> mappers)
		{
			IReadOnlyDictionary<string, string> modelProperties = ModelInfo.GetProperties(recordType);

			var modelColumnBinding = mappers[typeof(ColumnBindings)]
				.MapFromWithoutCustomFields<ColumnBindings, BaseFrameworkMutableEntity<Framework.MetaData.Column>, Framework.MetaData.Column>(
					new FrameworkEntity<Framework.MetaData.Column>(column));

			// Unlike the column listing, custom names here use "CustomFields/" and the alias is
			// not lower-cased.
			modelColumnBinding.Name = modelProperties.ContainsKey(modelColumnBinding.AliasName)
				                          ? modelProperties[modelColumnBinding.AliasName]
				                          : "CustomFields" + "/" + modelColumnBinding.AliasName.PatchAlias();

			// Union typed columns can be null at this point. Check first and return if null
			if (!(column.HasPickList && column.PickList != null))
			{
				return modelColumnBinding;
			}

			modelColumnBinding.RecordType = recordType;
			modelColumnBinding.PicklistId = column.PickList.PicklistID;
			modelColumnBinding.IsLimitToList = column.PickList.IsLimitToList;
			modelColumnBinding.IsMultiSelect = column.PickList.IsMultiSelect;
			modelColumnBinding.IsTypeAhead = column.PickList.IsTypeAhead;
			modelColumnBinding.ShowDescription = column.PickList.ShowDescription;

			return modelColumnBinding;
		}

		/// <summary>
		///     Create a dropdown picklist
		/// </summary>
		/// <param name="list">The list definition</param>
		/// <param name="framework">The act framework</param>
		/// <param name="mappers">Mapper collection</param>
		public DropDownList CreateDropDownList(CreateDropDownList list, ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			// A name already in use fails validation, with a ModelStateException whose error is
			// keyed on "Name".
			if (framework.PickLists.GetPickListByName(list.Name) != null)
			{
				ModelStateDictionary errors = new ModelStateDictionary();
				errors.AddModelError(nameof(list.Name), $"DropDown with name '{list.Name}' already exist.");

				throw new ModelStateException("Model validation exceptions") { ModelState = errors };
			}

			var picklist = framework.PickLists.CreatePickList(list.Type, list.Name, list.Description, list.IsEditable, list.IsAutoInsert);

			if (list.Items != null)
			{
				foreach (var item in list.Items)
				{
					picklist.Items.Add(new PickListItem(item.Value, item.Description));
				}
			}

			// Items are added in memory and saved by UpdatePickList. The result is then re-read,
			// so it carries the stored IDs.
			framework.PickLists.UpdatePickList(picklist);

			return GetDropDownList(picklist.ID, framework, mappers);
		}
		/// <summary>
		///     Create or update metadata schema
		/// </summary>
		/// <param name="entityName">Entity name</param>
		/// <param name="column">Attributes of the column to create</param>
		/// <param name="framework">Framework context</param>
		/// <param name="mappers">ModelMapper instance</param>
		/// <returns></returns>
		public Column CreateField(string entityName, NewColumn column, ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			if (column.Name == null)
			{
				throw new ArgumentNullException(nameof(column.Name));
			}

			if (column.Name.Trim().Length == 0)
			{
				throw new ArgumentException("Empty name provided", nameof(column.Name));
			}

			// The entity name is normalised first, and only entities defined in RecordType can
			// take a new field. Anything else ends in "Invalid column".
			entityName = GetRecordType(entityName);

			FieldDescriptor fieldDescriptor = null;

			if (Enum.IsDefined(typeof(RecordType), entityName))
			{
				fieldDescriptor = CreateFieldDescriptor(entityName, column, framework);
			}

			if (fieldDescriptor == null || fieldDescriptor.ID == Guid.Empty)
			{
				throw new Exception("Invalid column");
			}

			// The schema must be refreshed after saving, before the field is read back by name.
			framework.Fields.Save(fieldDescriptor);
			framework.Fields.RefreshSchema();

			return this.GetFields(fieldDescriptor.Name, entityName, false, framework, mappers);
		}

		/// <summary>
		///     Create or update metadata schema
		/// </summary>
		/// <param name="entityName">Entity name</param>
		/// <param name="column">Attributes of the column to create</param>
		/// <param name="framework">Framework context</param>
		/// <param name="mappers">ModelMapper instance</param>
		/// <returns></returns>
		public List<Column> CreateAddressFields(string entityName, NewColumn column, ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			var addressColumns = new List<Column>();
			// Enum.Parse throws for entities that are not RecordType values.
			var recordType = (RecordType)Enum.Parse(typeof(RecordType), GetRecordType(entityName));
			var addressTemplate = new AddressTemplate(column.Name, recordType);
			framework.Templates.Save(addressTemplate);
			// The schema is refreshed before reading fields so the columns created by the template
			// exist.
			framework.Templates.RefreshSchema(false);

			// get the fields from the database
			// with the name(template name) example "testAddress_line1"
			// and returnc the array to the UI
			var fieldDescriptors = framework.Fields.GetFields(recordType);
			for (int i = 0; i < fieldDescriptors.Count; i++)
			{
				// Template columns are named "<name>_<part>" and compared case-insensitively, so
				// the name "billing" matches "billing_city".
				if (fieldDescriptors[i].ColumnName.Equals(string.Format("{0}_line1", column.Name), StringComparison.InvariantCultureIgnoreCase) ||
					fieldDescriptors[i].ColumnName.Equals(string.Format("{0}_line2", column.Name), StringComparison.InvariantCultureIgnoreCase) ||
					fieldDescriptors[i].ColumnName.Equals(string.Format("{0}_line3", column.Name), StringComparison.InvariantCultureIgnoreCase) ||
					fieldDescriptors[i].ColumnName.Equals(string.Format("{0}_city", column.Name), StringComparison.InvariantCultureIgnoreCase) ||
					fieldDescriptors[i].ColumnName.Equals(string.Format("{0}_state", column.Name), StringComparison.InvariantCultureIgnoreCase) ||
					fieldDescriptors[i].ColumnName.Equals(string.Format("{0}_postalcode", column.Name), StringComparison.InvariantCultureIgnoreCase) ||
					fieldDescriptors[i].ColumnName.Equals(string.Format("{0}_countryname", column.Name), StringComparison.InvariantCultureIgnoreCase))
				{
					addressColumns.Add(this.GetFields(fieldDescriptors[i].Name, entityName, false, framework, mappers));
				}
			}

			return addressColumns;
		}

		/// <summary>
		///     Create or update metadata schema
		/// </summary>
		/// <param name="entityName">Entity name</param>
		/// <param name="column">Attributes of the column to create</param>
		/// <param name="framework">Framework context</param>
		/// <param name="mappers">ModelMapper instance</param>
		/// <returns></returns>
		public List<Column> CreatePhoneFields(string entityName, NewColumn column, ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			var phoneColumns = new List<Column>();
			var recordType = (RecordType)Enum.Parse(typeof(RecordType), GetRecordType(entityName));
			var phoneTemplate = new PhoneTemplate(column.Name, recordType);

			framework.Templates.Save(phoneTemplate);
			framework.Templates.RefreshSchema(false);

			// get the fields from the database
			// with the name(template name) example "testPhone_suffix"
			// and return the array to the UI
			var fieldDescriptors = framework.Fields.GetFields(recordType);
			for (int i = 0; i < fieldDescriptors.Count; i++)
			{
				// A phone template adds the "<name>_suffix" and "<name>_numberdisplay" columns.
				if (fieldDescriptors[i].ColumnName.Equals(string.Format("{0}_suffix", column.Name), StringComparison.InvariantCultureIgnoreCase) ||
					fieldDescriptors[i].ColumnName.Equals(string.Format("{0}_numberdisplay", column.Name), StringComparison.InvariantCultureIgnoreCase))
				{
					phoneColumns.Add(this.GetFields(fieldDescriptors[i].Name, entityName, false, framework, mappers));
				}
			}

			return phoneColumns;
		}

		/// <summary>
		///     Updates the field.
		/// </summary>
		/// <param name="column">The column.</param>
		/// <param name="framework">The act framework</param>
		/// <param name="mappers">Mapper collection</param>
		/// <returns>Column.</returns>
		/// <exception cref="System.ArgumentNullException">RecordType</exception>
		/// <exception cref="System.ArgumentException">Empty name provided;Name</exception>
		public Column UpdateField(Column column, ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			if (string.IsNullOrWhiteSpace(column.RecordType))
			{
				throw new ArgumentNullException(nameof(column.RecordType));
			}

			if (column.Name == null)
			{
				throw new ArgumentNullException(nameof(column.Name));
			}

			if (column.Name.Trim().Length == 0)
			{
				throw new ArgumentException("Empty name provided", nameof(column.Name));
			}

			FieldDescriptor fieldDescriptor = this.UpdateFieldDescriptor(column, framework);
			framework.Fields.Save(fieldDescriptor);
			framework.Fields.RefreshSchema(); // Need to call because name of column and other attributes might have changed.

			return this.GetFields(fieldDescriptor.Name, column.RecordType, false, framework, mappers);
		}

		#endregion

		#region IMetadataService Members

		/// <summary>
		///     Retrieves information used for updating the column display purposes
		/// </summary>
		/// <param name="entityName">Name of the entity</param>
		/// <returns>An EnumTypes</returns>
		public IEnumerable<EnumTypes> GetAllowedDataTypes(string entityName)
		{
			RecordType outVal;
			// Parsing is case-sensitive. A name that doesn't parse gets every data type without
			// exclusions.
			bool isDefined = Enum.TryParse(entityName, out outVal);
			var allowedTypes = new List<EnumTypes>();

			foreach (FieldDataType dataType in (FieldDataType[])Enum.GetValues(typeof(FieldDataType)))
			{
				if (isDefined)
				{
					// Picture is withheld for Contact, Company, Group and Note, Time for Contact,
					// Company and Note, and Lookup for Note.
					switch (dataType)
					{
						case FieldDataType.Picture:
							if (outVal == RecordType.Contact ||
								outVal == RecordType.Company ||
								outVal == RecordType.Group)
							{
								continue;
							}
							else if (outVal == RecordType.Note)
							{
								continue;
							}
							break;
						case FieldDataType.Time:
							if (outVal == RecordType.Contact ||
								outVal == RecordType.Company)
							{
								continue;
							}
							else if (outVal == RecordType.Note)
							{
								continue;
							}
							break;
						case FieldDataType.Lookup:
							if (outVal == RecordType.Note)
							{
								continue;
							}
							break;
					}
				}
				allowedTypes.Add(new EnumTypes { Name = dataType.ToString(), Value = (byte)dataType });
			}
			return allowedTypes;
		}

		/// <summary>
		///     Delete a picklist by id
		/// </summary>
		/// <param name="id">identifier of the list to be deleted</param>
		/// <param name="framework">The act framework</param>
		/// <returns>Boolean value indicating if the operation was performed successfully</returns>
		public bool DeleteDropDownList(Guid id, ActFramework framework)
		{
			var picklist = framework.PickLists.GetPickList(id);
			if (picklist == null)
			{
				return false;
			}

			try
			{
				framework.PickLists.DeletePickList(picklist);
			}
			catch
			{
				// Any exception from the delete is swallowed and reported as false.
				return false;
			}

			return true;
		}

		/// <summary>
		///     Deletes the field.
		/// </summary>
		/// <param name="entityName">Name of the entity.</param>
		/// <param name="id">The identifier.</param>
		/// <param name="framework">The act framework</param>
		/// <returns>returns true or false</returns>
		public bool DeleteField(string entityName, Guid id, ActFramework framework)
		{
			// The name is taken from entity name to record type to table name and back. For
			// example, "products" gives "Product", then "product_service", then "Product". The
			// table name finds the entity descriptor and the record type feeds the enum.
			string recordTypeStr = GetNameFromRecordType(GetRecordType(entityName));
			string recordTypeEnumString = GetRecordType(recordTypeStr);
			RecordType recordType = (RecordType)Enum.Parse(typeof(RecordType), recordTypeEnumString);

			var descriptor =
				GetEntityDescriptors(null, framework).FirstOrDefault(d => d.Name.Equals(recordTypeStr, StringComparison.CurrentCultureIgnoreCase));

			FieldDescriptor fieldDescriptor =
				this.GetFieldDescriptors(default(Guid?), descriptor, false, framework).FirstOrDefault(fd => fd.ID == id);

			if (fieldDescriptor != null)
			{
				try
				{
					// For a virtual field that belongs to an address template, the whole template
					// is deleted, which removes every field in the group. Only address templates
					// are checked; other virtual fields fall through to Fields.Delete.
					if (fieldDescriptor.IsVirtual)
					{
						string templateBaseName = GetTemplateBaseName(fieldDescriptor);

						if (framework.Templates.HasAddress(templateBaseName, recordType))
						{
							AddressTemplateCollection addresses = framework.Templates.GetAddressTemplates(recordType);
							for (int i = 0; i < addresses.Count; i++)
							{
								if (addresses[i].Name.Equals(templateBaseName, StringComparison.InvariantCultureIgnoreCase))
								{
									AddressTemplate template = addresses[i];
									framework.Templates.Delete(template);
									framework.Fields.RefreshSchema();

									return true;
								}
							}
						}
					}

					framework.Fields.Delete(fieldDescriptor);
					framework.Fields.RefreshSchema();

					return true;
				}
				catch
				{
					// Every exception is logged with this message and rethrown.
					this.log.Error("Unable to delete field: Database wasn't locked");
					throw;
				}
			}

			return false;
		}

		private string GetTemplateBaseName(FieldDescriptor fieldDescriptor)
		{
			// The template base name is the display name up to its first space, so "billing City"
			// gives "billing". A name with no space is used whole.
			int delim = fieldDescriptor.Name.IndexOf(" ", StringComparison.Ordinal);
			if (delim >= 0)
			{
				return fieldDescriptor.Name.Substring(0, delim);
			}

			return fieldDescriptor.Name;
		}

		/// <summary>
		///     Get a list specified by its id
		/// </summary>
		/// <param name="id">The id of the list to retrieve</param>
		/// <param name="framework">The act framework</param>
		/// <param name="mappers">Mapper collection</param>
		/// <returns>A <see cref="PickList" /></returns>
		public DropDownList GetDropDownList(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			var picklist = framework.PickLists.GetPickList(id);

			var model = mappers[typeof(DropDownList)]
							.MapFromWithoutCustomFields<DropDownList, BaseFrameworkMutableEntity<Framework.PickLists.PickList>, Framework.PickLists.PickList>(
								new FrameworkEntity<Framework.PickLists.PickList>(picklist));

			// Items are read only when the picklist exists, and entries that are not PickListItem
			// are skipped.
			var items = picklist?.Items.GetEnumerator();
			if (items != null)
			{
				while (items.MoveNext())
				{
					PickListItem item = items.Current as PickListItem;
					if (item != null)
					{
						model.Items.Add(new DropDownPickListItem
						{
							Id = item.ID,
							Value = item.Value.ToString(),
							Description = item.Description
						});
					}
				}
			}

			return model;
		}

		/// <summary>
		///     Retrieve a descriptor of custom picklist in the Act database.
		/// </summary>
		/// <param name="framework">The act framework</param>
		/// <param name="mappers">Mapper collection</param>
		/// <param name="options">OData query options</param>
		/// <returns><see cref="IEnumerable{DropDownPickListItem}" />, a list of picklists</returns>
		public IQueryable GetDropDownLists(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<DropDownList> options)
		{
			var models = new List<DropDownList>();

			foreach (Framework.PickLists.PickList picklist in framework.PickLists.GetPickLists())
			{
				var model = mappers[typeof(DropDownList)]
					.MapFromWithoutCustomFields<DropDownList, BaseFrameworkMutableEntity<Framework.PickLists.PickList>, Framework.PickLists.PickList>(
						new FrameworkEntity<Framework.PickLists.PickList>(picklist));

				// Items are filled only when $select or $expand is present, so a plain listing
				// returns lists with empty Items.
				if (options?.SelectExpand != null)
				{
					IEnumerator enumerator = picklist.Items.GetEnumerator();
					while (enumerator.MoveNext())
					{
						PickListItem item = enumerator.Current as PickListItem;
						if (item != null)
						{
							model.Items.Add(new DropDownPickListItem
							{
								Id = item.ID,
								Value = item.Value.ToString(),
								Description = item.Description
							});
						}
					}
				}
				models.Add(model);
			}

			// With no query options this returns null, not the unfiltered lists.
			return options?.ApplyTo(models.AsQueryable());
		}

		/// <summary>
		///     Returns a list of items in the specified picklist
		/// </summary>
		/// <param name="list">the id of the list</param>
		/// <param name="framework">The act framework</param>
		/// <param name="mappers">Mapper collection</param>
		public IEnumerable<DropDownPickListItem> GetDropDownPickListItem(Guid list, ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			// The list must exist; a null picklist makes this throw.
			return framework.PickLists.GetPickList(list).Items.Cast<PickListItem>().Select(
				p =>
						mappers[typeof(DropDownPickListItem)]
							.MapFromWithoutCustomFields<DropDownPickListItem, BaseFrameworkMutableEntity<PickListItem>, PickListItem>(
								new FrameworkEntity<PickListItem>(p))).
							   ToList();
		}

		/// <summary>
		///     Returns a list of items in the specified picklist
		/// </summary>
		/// <param name="list">the id of the list</param>
		/// <param name="framework">The act framework</param>
		/// <param name="mappers">Mapper collection</param>
		/// <param name="options">OData query options</param>
		public IQueryable GetDropDownPickListItem(Guid list, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<DropDownPickListItem> options)
		{
			var models = framework.PickLists.GetPickList(list).Items.Cast<PickListItem>().Select(
					p =>
						mappers[typeof(DropDownPickListItem)]
							.MapFromWithoutCustomFields<DropDownPickListItem, BaseFrameworkMutableEntity<PickListItem>, PickListItem>(
								new FrameworkEntity<PickListItem>(p)));

			// With no query options this returns null.
			return options?.ApplyTo(models.AsQueryable());
		}

		public DropDownPickListItem GetDropDownPickListItem(Guid list, Guid item, ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			// Returns null when the item is not in the list.
			return framework.PickLists.GetPickList(list).Items.Cast<PickListItem>().
								   Where(p => p.ID == item).Select(
									   p =>
											   mappers[typeof(DropDownPickListItem)]
												   .MapFromWithoutCustomFields<DropDownPickListItem, BaseFrameworkMutableEntity<PickListItem>, PickListItem>(
													   new FrameworkEntity<PickListItem>(p))).
								   FirstOrDefault();
		}

		/// <summary>
		///     Gets the entities.
		/// </summary>
		/// <param name="framework">The act framework</param>
		/// <param name="mappers">Mapper collection</param>
		/// <param name="options">OData query options</param>
		/// <returns>Returns a list of the displayable entities or tables</returns>
		public IQueryable GetEntities(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Entity> options)
		{
			var entities = new List<Entity>();

			foreach (CustomEntityDescriptor customEntityDescriptor in GetEntityDescriptors(null, framework))
			{
				Framework.MetaData.Entity entity = framework.SchemaMetaData.EntityByName[customEntityDescriptor.Name] as Framework.MetaData.Entity;
				if (entity != null)
				{
					var model = mappers[typeof(Entity)]
							.MapFromWithoutCustomFields<Entity, BaseFrameworkMutableEntity<Framework.MetaData.Entity>, Framework.MetaData.Entity>(
								new FrameworkEntity<Framework.MetaData.Entity>(entity));

					model.RecordType = GetRecordType(model.Name);

					if (entity.ParentEntities != null)
					{
						// Parent names become sorted, comma-separated record types, for example
						// "Company, Contact".
						model.Parents = string.Join(
							", ",
							entity.ParentEntities.Select(p => GetRecordType(p.Name)).OrderBy(
								o => o));
					}

					entities.Add(model);
				}
			}

			// options must be non-null here.
			return options.ApplyTo(entities.AsQueryable()).
							AsQueryable();
		}

		/// <summary>
		///     Get Column using column ID.
		/// </summary>
		/// <param name="id">Id of the column</param>
		/// <param name="framework">The act framework</param>
		/// <param name="mappers">Mapper collection</param>
		/// <returns>Returns the column specified by id or null if not found</returns>
		public Column GetFields(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			// Searches fields of every entity with read access.
			return this.GetColumns(id, true, framework, mappers).FirstOrDefault();
		}

		/// <summary>
		///     Returns a list of the columns given an entity name and visibility criteria
		/// </summary>
		/// <param name="isVisible">Visibility settings for the column</param>
		/// <param name="framework">The act framework</param>
		/// <param name="mappers">Mapper collection</param>
		/// <param name="options">OData query options</param>
		/// <returns>Returns a list of column description models for given entity</returns>
		public IQueryable GetFields(bool isVisible, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Column> options)
		{
			IQueryable<Column> columns = this.GetColumns(default(Guid?), isVisible, framework, mappers).AsQueryable();

			if (options == null)
			{
				return columns;
			}

			return options.ApplyTo(columns);
		}

		/// <summary>
		///     Get Column using column ID and entity name.
		/// </summary>
		/// <param name="id">Id of the column</param>
		/// <param name="entityName">Name of the entity</param>
		/// <param name="isVisible">Visibility setting</param>
		/// <param name="framework">The act framework</param>
		/// <param name="mappers">Mapper collection</param>
		/// <returns>Returns the column specified by id and entity name or null if not found</returns>
		public Column GetFields(Guid id, string entityName, bool isVisible, ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			return this.GetColumns(id, entityName, isVisible, framework, mappers).FirstOrDefault();
		}

		/// <summary>
		///     Get Column using column name and entity name.
		/// </summary>
		/// <param name="name">Name of the column</param>
		/// <param name="entityName">Name of the entity</param>
		/// <param name="isVisible">Visibility setting</param>
		/// <param name="framework">The act framework</param>
		/// <param name="mappers">Mapper collection</param>
		/// <returns>Returns the column specified by id and entity name or null if not found</returns>
		public Column GetFields(string name, string entityName, bool isVisible, ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			return this.GetColumns(name, entityName, isVisible, framework, mappers).FirstOrDefault();
		}

		/// <summary>
		///     Returns a list of the columns given an entity name and visibility criteria
		/// </summary>
		/// <param name="entityName">Name of the entity</param>
		/// <param name="isVisible">Visibility settings for the column</param>
		/// <param name="framework">The act framework</param>
		/// <param name="mappers">Mapper collection</param>
		/// <param name="options">OData query options</param>
		/// <returns>Returns a list of column description models for given entity</returns>
		public IQueryable GetFields(string entityName, bool isVisible, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Column> options)
		{
			IQueryable<Column> columns = this.GetColumns(default(Guid?), entityName, isVisible, framework, mappers).AsQueryable();

			if (options == null)
			{
				return columns;
			}

			return options.ApplyTo(columns);
		}

		/// <summary>
		///     Retrieve column bindings for picklists. The is used on the client side in picklist designer
		/// </summary>
		/// <param name="id">The id of the picklist definition</param>
		/// <param name="entityName">The entity for which to retrieve the column binding</param>
		/// <param name="isVisible">Visibility setting</param>
		/// <param name="framework">The act framework</param>
		/// <param name="mappers">Mapper collection</param>
		/// <returns>Returns a list of column bindings for the specified picklist</returns>
		public PickList GetPicklists(Guid id, string entityName, bool isVisible, ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			string recordType = GetNameFromRecordType(GetRecordType(entityName));
			var descriptor =
				GetEntityDescriptors(null, framework).FirstOrDefault(d => d.Name.Equals(recordType, StringComparison.CurrentCultureIgnoreCase));
			IEnumerable<Framework.Database.FieldDescriptor> fieldDescriptors = this.GetFieldDescriptors(default(Guid?), descriptor, isVisible, framework);

			if (fieldDescriptors != null)
			{
				IEnumerable<ColumnBindings> columnBindings = GetColumnBindings(framework, mappers, fieldDescriptors);

				// Returns null when no field on the entity binds to this picklist.
				return AppendFieldsToPicklist(framework,
				                              mappers,
				                              columnBindings.Where(c => c.PicklistId == id)).FirstOrDefault();
			}

			return null;
		}

		/// <summary>
		///     Retrieve a descriptor of custom picklist in the Act database.
		/// </summary>
		/// <param name="entityName">Optionally filter the picklists according to the specified entity type.</param>
		/// <param name="isVisible">
		///     Optionally filter the picklists according to whether they're visible.
		///     This parameter only takes effect when entityType is specified and otherwise has no effect.
		/// </param>
		/// <param name="framework">The act framework</param>
		/// <param name="mappers">Mapper collection</param>
		/// <param name="options">OData query options</param>
		/// <returns><see cref="IEnumerable{PickList}" />, a list of picklists</returns>
		public IQueryable GetPicklists(string entityName, bool isVisible, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<PickList> options)
		{
			string recordType = GetNameFromRecordType(GetRecordType(entityName));
			var descriptor =
				GetEntityDescriptors(null, framework).FirstOrDefault(d => d.Name.Equals(recordType, StringComparison.CurrentCultureIgnoreCase));
			IEnumerable<Framework.Database.FieldDescriptor> fieldDescriptors = this.GetFieldDescriptors(default(Guid?), descriptor, isVisible, framework);
			if (fieldDescriptors != null)
			{
				IEnumerable<ColumnBindings> columnBindings = GetColumnBindings(framework, mappers, fieldDescriptors);
				var columns = AppendFieldsToPicklist(framework, mappers, columnBindings).AsQueryable();
				// options must be non-null here.
				return options.ApplyTo(columns).AsQueryable();
			}

			return new List<PickList>().AsQueryable();
		}

		/// <summary>
		///     Update a picklist
		/// </summary>
		/// <param name="modified">The updated list</param>
		/// <param name="framework">The act framework</param>
		/// <param name="mappers">Mapper collection</param>
		/// <param name="partial">Determine whether it is a partial update.</param>
		public DropDownList UpdateDropDownList(DropDownList modified, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false)
		{
			Framework.PickLists.PickList current = framework.PickLists.GetPickList(modified.Id);

			// Scalar properties are mapped onto the stored list before items are reconciled. The
			// partial flag is left to the mapper.
			mappers[typeof(DropDownList)].MapToWithoutCustomFields<DropDownList, BaseFrameworkMutableEntity<Framework.PickLists.PickList>, Framework.PickLists.PickList>(
				modified,
				new FrameworkEntity<Framework.PickLists.PickList>(current), isPartial: partial);

			// Items are matched by ID. Current items missing from the request are removed, and
			// request items with an unknown ID are added as new items. Items present in both take
			// the requested value and description.
			Guid[] currentIds = current.Items.Cast<PickListItem>().Select(c => c.ID).ToArray();
			Guid[] modifiedIds = modified.Items.Select(c => c.Id).ToArray();

			// Deleted Items
			foreach (
				var exists in
				current.Items.Cast<PickListItem>().ToList().Where(
					exists => currentIds.Except(modifiedIds).Any(deleteId => deleteId == exists.ID)))
			{
				current.Items.Remove(exists);
			}

			// Modified Items
			foreach (PickListItem exists in current.Items.Cast<PickListItem>().Where(c => modifiedIds.Contains(c.ID)).ToList())
			{
				DropDownPickListItem item = modified.Items.First(m => m.Id == exists.ID);
				exists.Value = item.Value;
				exists.Description = item.Description;
			}

			// Added Items
			foreach (DropDownPickListItem item in modified.Items.ToList().Where(item => modifiedIds.Except(currentIds).Any(itemId => itemId == item.Id)))
			{
				// The new item is built from value and description only, so the Id sent in the
				// request is not kept.
				current.Items.Add(new PickListItem(item.Value, item.Description));
			}

			framework.PickLists.UpdatePickList(current);

			return GetDropDownList(current.ID, framework, mappers);
		}

		#endregion
	}
}
