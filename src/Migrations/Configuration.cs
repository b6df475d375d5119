using System.Data.Entity.Migrations;
using System.Data.Entity.SqlServer;

using act.web.api.Webhooks.Schema;

namespace act.web.api.Migrations
{
	using System;
	using System.Collections.Generic;
	using System.Data.Entity;
	using System.Data.Entity.Infrastructure.Annotations;
	using System.Data.Entity.Migrations;
	using System.Data.Entity.Migrations.Model;
	using System.Data.Entity.Migrations.Utilities;
	using System.Data.Entity.SqlServer;

	/// <summary>
	/// Migrations must be added by hand, and the custom SQL generator is registered for the SQL
	/// Server provider so column defaults from annotations reach the generated SQL.
	/// </summary>
	internal sealed class Configuration : DbMigrationsConfiguration<WebhookContext>
	{
	    public Configuration()
		{
			AutomaticMigrationsEnabled = false;
			// Replaces the stock SQL Server generator for this context only.
			SetSqlGenerator(SqlProviderServices.ProviderInvariantName, new SqlServerDefaultValueAnnotation());
		}

		protected override void Seed(WebhookContext context)
		{
			//  This method will be called after migrating to the latest version.

			//  You can use the DbSet<T>.AddOrUpdate() helper extension method 
			//  to avoid creating duplicate seed data.
		}
	}

	/// <summary>
	/// Turns the "DefaultValueBinding" column annotation into SQL defaults before the base
	/// generator writes each column.
	/// </summary>
	internal class SqlServerDefaultValueAnnotation : SqlServerMigrationSqlGenerator
	{
		/// <summary>
		/// Gives every generated DECLARE a distinct variable name, so several drops in one
		/// migration script don't redeclare the same T-SQL variable.
		/// </summary>
		private int defaultConstraintCounter;

		protected override void Generate(AddColumnOperation addColumnOperation)
		{
			// Must run before base.Generate, which reads DefaultValueSql when it writes the
			// column.
			this.SetDefaultValue(
				addColumnOperation.Table,
				addColumnOperation.Column);

			base.Generate(addColumnOperation);
		}

		protected override void Generate(AlterColumnOperation alterColumnOperation)
		{
			this.SetDefaultValue(
				alterColumnOperation.Table,
				alterColumnOperation.Column);

			base.Generate(alterColumnOperation);
		}

		protected override void Generate(CreateTableOperation createTableOperation)
		{
			this.SetDefaultValue(
				createTableOperation.Name,
				createTableOperation.Columns);

			base.Generate(createTableOperation);
		}

		protected override void Generate(AlterTableOperation alterTableOperation)
		{
			this.SetDefaultValue(
				alterTableOperation.Name,
				alterTableOperation.Columns);

			base.Generate(alterTableOperation);
		}

		/// <summary>
		/// Builds T-SQL that looks up the column's default constraint by name and drops it if one
		/// exists. Quotes are doubled for string literals and "]" for the bracketed table name.
		/// </summary>
		private string DropDefaultConstraint(string schema, string table, string column)
		{
			var schemaLiteral = schema.Replace("'", "''");
			var tableLiteral = table.Replace("]", "]]").Replace("'", "''");
			var columnLiteral = column?.Replace("'", "''");

			var code = new System.Text.StringBuilder();
			code.AppendLine($"DECLARE @var{defaultConstraintCounter} NVARCHAR(128);");
			code.AppendLine($"SELECT @var{defaultConstraintCounter} = name");
			code.AppendLine($"FROM sys.default_constraints");
			code.AppendLine($"WHERE parent_object_id = object_id(N'{schemaLiteral}.[{tableLiteral}]') AND");
			code.AppendLine($"   col_name(parent_object_id, parent_column_id) = '{columnLiteral}';");
			code.AppendLine($"IF @var{defaultConstraintCounter} IS NOT NULL");
			code.AppendLine($"   EXECUTE('ALTER TABLE {schemaLiteral}.[{tableLiteral}] DROP CONSTRAINT [' + @var{defaultConstraintCounter} + ']')");

			defaultConstraintCounter++;

			return code.ToString();
		}

		/// <summary>
		/// fullTableName must be exactly "schema.table"; a name with no dot or with extra dots
		/// throws.
		/// </summary>
		private void SetDefaultValue(string fullTableName, ColumnModel column)
		{
			var nameParts = fullTableName.Split('.');

			if (nameParts.Length != 2)
			{
				throw new Exception("Invalid table name.");
			}

			AnnotationValues annotation;

			var tableSchema = nameParts[0];
			var tableName = nameParts[1];

			if (column.Annotations.TryGetValue("DefaultValueBinding", out annotation))
			{
				// A null new value means the default was removed, so the existing constraint is
				// dropped; this statement is emitted ahead of the column's own statement.
				if (annotation.NewValue == null)
				{
					column.DefaultValueSql = null;

					using (var writer = SqlServerMigrationSqlGenerator.Writer())
					{
						writer.WriteLine(this.DropDefaultConstraint(tableSchema, tableName, column.Name));
						Statement(writer);
					}
				}
				else
				{
					// A non-null value is used verbatim as the SQL default expression.
					column.DefaultValueSql = annotation.NewValue.ToString();
				}
			}
		}

		private void SetDefaultValue(string table, IEnumerable<ColumnModel> columns)
		{
			foreach (var column in columns)
			{
				this.SetDefaultValue(table, column);
			}
		}
	}
}
