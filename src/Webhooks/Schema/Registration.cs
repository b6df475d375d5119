using act.web.api.models.WebHooks;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.RegularExpressions;

namespace act.web.api.Webhooks.Schema
{
    /// <summary>
    /// Maps to the Webhooks.Registration table. UserId leads both unique indexes, so every unique
    /// combination is scoped to one user.
    /// </summary>
    [Table("Registration", Schema = "Webhooks")]
    public class Registration
    {
        [Key]
        [Column(Order = 1)]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Guid Id { get; set; }

        /// <summary>
        /// Lowercased "monitor/triggerevent" built from the enum names. It is not stored, so it
        /// cannot be queried in SQL.
        /// </summary>
        [NotMapped]
        public string Name => $"{Monitor}/{TriggerEvent}".ToLower();

        [Required]
        [Index("IDX_Registration_MonitorTriggerEvents", IsUnique = true, Order = 2)]
        public long QueryId { get; set; }

        [Required]
        [Index("IDX_Registration_MonitorTriggerEvents", IsUnique = true, Order = 3)]
        public MonitorHooks Monitor { get; set; }

        [Required]
        [Index("IDX_Registration_MonitorTriggerEvents", IsUnique = true, Order = 5)]
        [MaxLength(255)]
        public string  MonitorName { get; set; }

        [Required]
        [Index("IDX_Registration_MonitorTriggerEvents", IsUnique = true, Order = 4)]
        public TriggerEvents TriggerEvent { get; set; }

        public string QueryOption { get; set; }

        /// <summary>
        /// A user may hold only one registration per QueryId, Monitor, TriggerEvent and
        /// MonitorName. The same user may also hold only one per ServerName, DatabaseName and
        /// GroupId. The Order values set the column order inside each index.
        /// </summary>
        [Index("IDX_Registration_MonitorTriggerEvents", IsUnique = true, Order = 1)]
        [Index("IDX_Registration_Grouping", IsUnique = true, Order = 1)]
        public Guid UserId { get; set; }

        [Required]
        [MaxLength(50)]
        public string Username { get; set; }

        [Required]
        [MaxLength(124)]
        [Index("IDX_Registration_Grouping", IsUnique = true, Order = 3)]
        public string DatabaseName { get; set; }

        [Required]
        [MaxLength(15)]
        [Index("IDX_Registration_Grouping", IsUnique = true, Order = 2)]
        public string ServerName { get; set; }

        [Required]
        public string Authority { get; set; }

        [Required]
        public string Token { get; set; }

        [Required]
        [Index("IDX_Registration_Grouping", IsUnique = true, Order = 4)]
        public int GroupId { get; set; }
        
        [NotMapped]
        public string BaseUrl => Regex.Match(ResourceUrl, @".*\://.+(?=\/act\.web\.api)").ToString();
        [Required]
        public string ResourceUrl { get; set; }

        [Required]
        [MaxLength(256)]
        public string CallbackUrl { get; set; }

        [MaxLength(100)]
        public string CallbackId { get; set; }

        [MaxLength(255)]
        [Required]
        public string CallbackToken { get; set; }

        /// <summary>
        /// The database fills this column, so a value set in code is not inserted. The DefaultValue
        /// text reaches the column through the convention in WebhookContext.
        /// </summary>
        [Required]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [DefaultValue("getutcdate()")]
        public DateTime Created { get; set; }

        public DateTime? Edited { get; set; }

        [Required]
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        [DefaultValue("getutcdate()")]
        public DateTime LastNotificationSent { get; set; }

        public DateTime? Suspended { get; set; }

        /// <summary>
        /// Byte range is 0 to 255. Incrementing past 255 without a check wraps to 0.
        /// </summary>
        [Required]
        [DefaultValue(0)]
        public byte FailedAttempts { get; set; }

        [Required]
        [DefaultValue(0)]
        public byte FailedRestarts { get; set; }

        public DateTime? LastFailedDate { get; set; }

        [MaxLength(255)]
        public string Description { get; set; }

        public override string ToString()
        {
            // Active means Suspended has no value.
            return $"Registration: {Id}, Server: {ServerName}, Database: {DatabaseName}, UserName: {Username}, Last Notification Sent: {LastNotificationSent}, Active: {!Suspended.HasValue}";
        }
    }
}
