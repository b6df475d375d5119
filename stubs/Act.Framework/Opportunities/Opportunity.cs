// Stand-in for the CRM engine's opportunity: an OPPORTUNITY row, its stage, and its links to contacts, companies, groups and products.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Shared.Collections;

namespace Act.Framework.Opportunities
{
    public partial class Opportunity : IData
    {
        Guid? stageBefore;

        OpportunityManager Opportunities => (OpportunityManager)Manager;

        public string Name
        {
            get => (string)Row["NAME"];
            set => Row["NAME"] = value;
        }

        public int Probability
        {
            get => (int?)Row["PROBABILITY"] ?? 0;
            set => Row["PROBABILITY"] = value;
        }

        /// <summary>Held in the STATUS column as its text: Open, Closed - Won, Closed - Lost, Inactive.</summary>
        public OpportunityStatus Status
        {
            get => StatusOf(Row);
            set => Row["STATUS"] = value == OpportunityStatus.Won || value == OpportunityStatus.Lost ? "Closed - " + value : value.ToString();
        }

        internal static OpportunityStatus StatusOf(Store.Row row)
        {
            var text = ((string)row["STATUS"] ?? string.Empty).Replace("Closed - ", string.Empty);
            return Enum.TryParse(text, true, out OpportunityStatus status) ? status : OpportunityStatus.Open;
        }

        public DateTime EstimatedCloseDate
        {
            get => (DateTime?)Row["ESTIMATEDCLOSEDATE"] ?? DateTime.MinValue;
            set => Row["ESTIMATEDCLOSEDATE"] = value;
        }

        public DateTime ActualCloseDate
        {
            get => (DateTime?)Row["ACTUALCLOSEDATE"] ?? DateTime.MinValue;
            set => Row["ACTUALCLOSEDATE"] = value;
        }

        /// <summary>The sum of the totals of the opportunity's products.</summary>
        public decimal ProductTotal => Opportunities.Framework.Products.OpportunityProductManager.RowsOf(ID).Sum(r => (decimal?)r["TOTAL"] ?? 0m);

        /// <summary>The stage; setting it also sets the process, and Update records the change in STAGE_HISTORY.</summary>
        public Stage Stage
        {
            get
            {
                var id = (Guid?)Row["STAGEID"];
                return id == null ? null : Opportunities.Framework.StageManager.GetStage(id.Value);
            }
            set
            {
                if (stageBefore == null)
                    stageBefore = (Guid?)Row["STAGEID"] ?? Guid.Empty;
                Row["STAGEID"] = value?.ID;
                Row["STAGENAME"] = value?.Name;
                Row["PROCESSID"] = value?.Process?.ID;
                Row["PROCESSNAME"] = value?.Process?.Name;
            }
        }

        public override void Update()
        {
            lock (Manager.Framework.Store.Sync)
            {
                var stageNow = (Guid?)Row["STAGEID"];
                if (stageBefore != null && stageNow != null && stageBefore != stageNow)
                {
                    var history = Manager.Framework.Store.Table("STAGE_HISTORY").Insert(Guid.NewGuid());
                    history["OPPORTUNITYID"] = ID;
                    history["STAGEFROMID"] = stageBefore == Guid.Empty ? null : stageBefore;
                    history["STAGETOID"] = stageNow;
                    history["CHANGEDATE"] = DateTime.UtcNow;
                }
                stageBefore = null;
                base.Update();
            }
        }

        internal Guid[] Linked(string kind) => Opportunities.Linked(ID, kind);

        void UpdateLinks(string kind, Guid[] added, Guid[] removed) => Opportunities.UpdateLinks(ID, kind, added, removed);

        public Companies.Company[] GetCompanies()
            => Opportunities.Framework.Companies.GetCompaniesByID(null, Linked("COMPANY")).Cast<Companies.Company>().ToArray();

        public Contacts.Contact[] GetContacts()
            => Opportunities.Framework.Contacts.GetContactsByID(null, Linked("CONTACT")).Cast<Contacts.Contact>().ToArray();

        public Groups.Group[] GetGroups()
            => Opportunities.Framework.Groups.GetGroupsByID(null, Linked("GROUP")).Cast<Groups.Group>().ToArray();

        public void UpdateCompanies(Guid[] added, Guid[] removed) => UpdateLinks("COMPANY", added, removed);

        public void UpdateContacts(Guid[] added, Guid[] removed) => UpdateLinks("CONTACT", added, removed);

        public void UpdateGroups(Guid[] added, Guid[] removed) => UpdateLinks("GROUP", added, removed);

        /// <summary>The opportunity's products, in the order of the sort keys.</summary>
        public OpportunityProductList GetProducts(SortCriteria[] sort)
            => Opportunities.Framework.Products.OpportunityProductManager.List(Store.Query.Apply(Opportunities.Framework.Products.OpportunityProductManager.RowsOf(ID), null, sort));

        /// <summary>Places the added products on this opportunity and takes the removed ones off it (they are deleted).</summary>
        public void UpdateProducts(OpportunityProduct[] added, OpportunityProduct[] removed)
        {
            lock (Manager.Framework.Store.Sync)
            {
                foreach (var product in added ?? new OpportunityProduct[0])
                {
                    product.Row["OPPORTUNITYID"] = ID;
                    product.Update();
                }
                foreach (var product in removed ?? new OpportunityProduct[0])
                    if ((Guid?)product.Row["OPPORTUNITYID"] == ID)
                        product.Manager.Table.Remove(product.ID);
            }
        }
    }
}
