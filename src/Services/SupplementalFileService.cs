using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Act.Framework;
using Act.Framework.Histories;
using Act.Framework.Notes;
using Act.Framework.SupplementalFiles;
using act.web.api.Internal.Extensions.Types;
using act.web.api.models.Attachments;
using act.web.api.models.SupplementalFiles;
using act.web.api.models.Utilities;
using Act.SDK.Mapping;
using Attachment = Act.Framework.SupplementalFiles.Attachment;
using Microsoft.AspNet.OData.Query;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using log4net;
using System.Resources;
using System.Security.AccessControl;

namespace act.web.api.Services
{
	public class SupplementalFileService : ISupplementalFileService
	{
		private readonly ILog log;
		private readonly IHistoryService HistoryService;
		private readonly INotesService NoteService;
		private readonly ResourceManager ResourceManager;

		public SupplementalFileService(IHistoryService historyService, INotesService noteService, ResourceManager resourceManager, ILog logger)
		{
			HistoryService = historyService;
			NoteService = noteService;
			ResourceManager = resourceManager;
			log = logger;
		}

		public bool AddAttachment(ActFramework framework, AttachmentMate associateTo, Guid id, models.Attachments.Attachment attachment)
		{
			var added = framework.SupplementalFileManager.CreateAttachment(associateTo, attachment.TempPath, attachment.DisplayName);
			framework.SupplementalFileManager.AddAttachment(added, id);

			return added != null;
		}

		/// <summary>
		/// False when the activity is not found; otherwise the result of DeleteAttachment.
		/// </summary>
		public bool DeleteActivityAttachments(ActFramework framework, Guid id)
		{
			var activity = ActivityService.GetActivityDomainEntity(id, DateTime.MinValue, framework);
			return activity != null && DeleteAttachment(framework.SupplementalFileManager, activity.Attachment);
		}

		public bool DeleteHistoryAttachments(ActFramework framework, Guid id)
		{
			var his = HistoryService.GetHistoryDomainEntity(id, framework);
			return his != null && DeleteAttachment(framework.SupplementalFileManager, his.Attachment);
		}

		public bool DeleteNoteAttachments(ActFramework framework, Guid id)
		{
			var note = NoteService.GetNoteDomainEntity(id, framework);
			return note != null && DeleteAttachment(framework.SupplementalFileManager, note.Attachment);
		}

		/// <summary>
		/// Return the path of the supplemental files.
		/// </summary>
		public string FilePath(string folder, ActFramework framework)
		{
			// act.db file has a method GetDataRootPath but we cannot use the methodinfo style on a non-dynamic
			// dependency so we have to look a little deeper to see it there
			var dbType = framework.ActDatabase.GetType();
			// Looked up on the runtime database type. A null or non-string result falls through to
			// the path beside the database file.
			var getRootPathM = dbType.GetMethod("GetDataRootPath", BindingFlags.Instance | BindingFlags.Public);
			if(getRootPathM != null)
			{
				var rootPath = getRootPathM.Invoke(framework.ActDatabase, new object[]{}) as String;
				if(rootPath != null)
				{
					var mtaPath = Path.Combine(rootPath, folder);
					log.DebugFormat("MTA supplemental file path: RootPath: {0}, Folder {1}, Path: {2}", rootPath, folder, mtaPath);
					return mtaPath;
				}
			}

			// Fallback layout is directory, then database name plus resource extension, then
			// folder. For directory D:\Data, database Sales and folder Attachments this gives
			// D:\Data\Sales<ext>\Attachments, where <ext> is the SupplementalFileLocationExtension
			// resource.
			var dbFileInfo = new FileInfo(framework.ActDatabase.DatabasePath);
			// A path at a drive root has no DirectoryName, and the empty string keeps Path.Combine
			// from throwing on null.
			var dirName = dbFileInfo.DirectoryName ?? string.Empty;
			var dbName = framework.CurrentDatabase;
			// A missing resource string concatenates as empty, which leaves just the database
			// name.
			var extension = dbName + ResourceManager.GetString("SupplementalFileLocationExtension");
			var path = Path.Combine(dirName, extension, folder);

			log.DebugFormat("Default supplemental file path: Directory: {0}, Database {1}, DefaultPath: {2}, Path: {3}", dirName, dbName, extension, path);
			return path;
		}

		public AttachmentEntity GetActivityAttachment(ActFramework framework, IDictionary<Type, Mapper> mappers, Guid activityId)
		{
			var activity = ActivityService.GetActivityDomainEntity(activityId, DateTime.MinValue, framework);
			if(activity == null)
			{
				return null;
			}
			return GetAttachment(activityId, activity.Attachment, mappers);
		}

		public AttachmentEntity GetHistoryAttachment(ActFramework framework, IDictionary<Type, Mapper> mappers, Guid historyId)
		{
			var activity = HistoryService.GetHistoryDomainEntity(historyId, framework);
			if(activity == null)
			{
				return null;
			}
			return GetAttachment(historyId, activity.Attachment, mappers);
		}

		public FileStream GetLayout(string filename, ActFramework framework)
		{
			// GetMethod by name alone throws AmbiguousMatchException if the runtime type overloads
			// GetLayout. The returned stream is not disposed here.
			var method = framework.SupplementalFileManager.GetType().GetMethod("GetLayout");
			if(method != null)
			{
				return method.Invoke(framework.SupplementalFileManager, new object[] { filename }) as FileStream;
			}
			return null;
		}

		public IQueryable GetLayoutDefinitions(ActFramework framework, ODataQueryOptions<Layout> options, Pagination pagination)
		{
			var method = framework.SupplementalFileManager.GetType().GetMethod("GetLayoutDefinitions");
			if(method != null)
			{
				var layouts = (IEnumerable<dynamic>)method.Invoke(framework.SupplementalFileManager, new object[] { });
				var apiLayouts = new List<Layout>();
				foreach(var layout in layouts)
				{
					// Properties are read by name. A missing Entity, IsPreference or LastEdit
					// gives null, which ChangeType cannot convert to a value type, so it throws. A
					// missing Layout only gives a null path.
					var entity = (RecordType)Convert.ChangeType(layout.GetType().GetProperty("Entity")?.GetValue(layout), typeof(RecordType));
					var layoutPath = layout.GetType().GetProperty("Layout")?.GetValue(layout) as string;
					var preference = (bool)Convert.ChangeType(layout.GetType().GetProperty("IsPreference")?.GetValue(layout), typeof(bool));
					var lastEdit = (DateTime)Convert.ChangeType(layout.GetType().GetProperty("LastEdit")?.GetValue(layout), typeof(DateTime));
					apiLayouts.Add(new Layout(entity, layoutPath, preference, lastEdit));
				}
				// Pagination is set from the full list before the OData options filter it.
				apiLayouts.SetPagination(options, pagination);
				var queryable = apiLayouts.AsQueryable();
				if(options == null)
				{
					return queryable;
				}
				return options.ApplyTo(queryable, new ODataQuerySettings());
			}
			return new List<Layout>().AsQueryable();
		}

		public AttachmentEntity GetNoteAttachment(ActFramework framework, IDictionary<Type, Mapper> mappers, Guid noteId)
		{
			var note = NoteService.GetNoteDomainEntity(noteId, framework);
			if(note == null)
			{
				return null;
			}
			return GetAttachment(noteId, note.Attachment, mappers);
		}

		public string TemporaryFolder
		{
			get
			{
				string tempDirPath = Path.Combine(Path.GetTempPath(), "act.web.api");
				if (!Directory.Exists(tempDirPath))
				{
					// Create a directory that allows IIS to read from the folder
					var tempDirInfo = Directory.CreateDirectory(tempDirPath);
					var security = tempDirInfo.GetAccessControl();
					// With InheritOnly, the read rule reaches files and subfolders created inside
					// the folder but not the directory itself. The rule is added only when the
					// directory is created, so an existing directory keeps its current ACL.
					security.AddAccessRule(new FileSystemAccessRule("NETWORK SERVICE", FileSystemRights.Read, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
					tempDirInfo.SetAccessControl(security);
				}
				return tempDirPath;
			}
		}

		private bool DeleteAttachment(SupplementalFileManager manager, Attachment attachment)
		{
			try
			{
				// Called through reflection because the method is non-public. Any exception is
				// logged and reported as false, including a TargetInvocationException that
				// wraps one thrown by the callee.
				var method = typeof(SupplementalFileManager).GetMethod("DeleteAttachment", BindingFlags.NonPublic | BindingFlags.Instance);
				if(method != null)
				{
					method.Invoke(manager, new object[] { attachment });
				}
				return true;
			}
			catch(Exception ex)
			{
				log.Error("Failed to delete supplemental file attachment.", ex);
			}
			return false;
		}

		private static AttachmentEntity GetAttachment(Guid id, Attachment attachment, IDictionary<Type, Mapper> mappers)
		{
			var attachMapper = mappers[typeof(models.Attachments.Attachment)];
			// Returns null unless the attachment exists and its file is still on disk. The entity
			// carries the owning record's id, not an attachment id.
			if (attachment != null && System.IO.File.Exists(attachment.FileName))
			{
				var atlAttach = attachMapper.MapFromWithoutCustomFields<models.Attachments.Attachment, FrameworkEntity<Attachment>, Attachment>(new FrameworkEntity<Attachment>(attachment), null);
				return new AttachmentEntity
				{
					Id = id,
					Attachment = atlAttach
				};
			}
			return null;
		}
	}
}
