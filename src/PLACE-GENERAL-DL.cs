using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using Soneta.Types;
using Soneta.Business;
using dorbenor.general.place.Model;

using Soneta.Place;
namespace dorbenor.general.place.PlaceGeneral
{
  /// <summary>
  /// Moduł pracuje w kontekście sesji.
  /// Przeznaczony jest do definiowania nowych tabel.
  /// Podstawowym obiektem modułu jest tabela.
  /// </summary>
  [System.CodeDom.Compiler.GeneratedCode("Soneta.CodeGenerators", "4")]
	
	public partial class PlaceGeneralModule : Module
	{
    private static Soneta.Business.App.ModuleInfo moduleInfo;
    static PlaceGeneralModule()
      {
      moduleInfo = new Soneta.Business.App.ModuleInfo(delegate(Soneta.Business.Session session){ return new PlaceGeneralModule(session);});
      DodatkiPodstawaTableInfo = new Soneta.Business.App.TableInfo.Create<dorbenor.general.place.Model.DodatkiPodstawa, 
dorbenor.general.place.Model.DodatekPodstawa, 
PlaceGeneralModule.DodatekPodstawaRecord>("DodatekP") {
IsConfig = true 
} 
;
      keyInfoDodatekPodstawaElementWyplaty = new Soneta.Business.App.KeyInfo(DodatkiPodstawaTableInfo, delegate(Soneta.Business.Table table){ return new PlaceGeneralModule.DodatekPodstawaTable.ElementWyplatyRelation(table);});
      keyInfoDodatekPodstawaElementWyplaty.Name = @"Relacja pola ElementWyplaty";
      keyInfoDodatekPodstawaElementWyplaty.RelationTo = @"DefinicjaElementu";
      keyInfoDodatekPodstawaElementWyplaty.KeyFields = new string[]{"ElementWyplaty","ID"};
      keyInfoDodatekPodstawaElementWliczany = new Soneta.Business.App.KeyInfo(DodatkiPodstawaTableInfo, delegate(Soneta.Business.Table table){ return new PlaceGeneralModule.DodatekPodstawaTable.ElementWliczanyRelation(table);});
      keyInfoDodatekPodstawaElementWliczany.Name = @"Relacja pola ElementWliczany";
      keyInfoDodatekPodstawaElementWliczany.RelationTo = @"DefinicjaElementu";
      keyInfoDodatekPodstawaElementWliczany.KeyFields = new string[]{"ElementWliczany","ID"};
    }

    public static PlaceGeneralModule GetInstance(ISessionable session)
    {
      return (PlaceGeneralModule) (session != null ? session.Session?.Modules[moduleInfo] : null);
    }

    private PlaceGeneralModule(Soneta.Business.Session session) : base(session){}

		[Browsable(false)]
    public PlaceModule Place
    {
      get
      {
        if (modulePlace == null) modulePlace = Soneta.Place.PlaceModule.GetInstance(Session);
        return modulePlace;
      }
    }
    private Soneta.Place.PlaceModule modulePlace;

    public dorbenor.general.place.Model.DodatkiPodstawa DodatkiPodstawa
    {
      get
      {
        return (dorbenor.general.place.Model.DodatkiPodstawa) this.Session.Tables[DodatkiPodstawaTableInfo];
      }
    }
    public static readonly Soneta.Business.App.TableInfo DodatkiPodstawaTableInfo;
    private static Soneta.Business.App.KeyInfo keyInfoDodatekPodstawaElementWyplaty;
    private static Soneta.Business.App.KeyInfo keyInfoDodatekPodstawaElementWliczany;
    #region DodatekPodstawaTable
    public abstract partial class DodatekPodstawaTable : Soneta.Business.GuidedTable
    {
      protected DodatekPodstawaTable() : base(){}
      public PlaceGeneralModule.DodatekPodstawaTable.ElementWyplatyRelation WgElementWyplaty
      {
        get
        {
          return (PlaceGeneralModule.DodatekPodstawaTable.ElementWyplatyRelation) this.Session.Keys[PlaceGeneralModule.keyInfoDodatekPodstawaElementWyplaty];
        }
      }
      public PlaceGeneralModule.DodatekPodstawaTable.ElementWliczanyRelation WgElementWliczany
      {
        get
        {
          return (PlaceGeneralModule.DodatekPodstawaTable.ElementWliczanyRelation) this.Session.Keys[PlaceGeneralModule.keyInfoDodatekPodstawaElementWliczany];
        }
      }
      public PlaceGeneralModule Module
      {
        get
        {
          return ((PlaceGeneralModule)(base.Module));
        }
      }

      public new System.Linq.IQueryable<dorbenor.general.place.Model.DodatekPodstawa> AsQuery()
      {
        return AsQuery<dorbenor.general.place.Model.DodatekPodstawa>();
      }

      public new dorbenor.general.place.Model.DodatekPodstawa this[int id]
      {
        get
        {
          return (dorbenor.general.place.Model.DodatekPodstawa) base[id];
        }
      }

      public new dorbenor.general.place.Model.DodatekPodstawa[] this[int[] ids]
      {
        get
        {
          return (dorbenor.general.place.Model.DodatekPodstawa[]) base[ids];
        }
      }

      public new dorbenor.general.place.Model.DodatekPodstawa this[System.Guid guid]
      {
        get
        {
          return (dorbenor.general.place.Model.DodatekPodstawa) base[guid];
        }
      }

      protected override Soneta.Business.Row CreateRow(Soneta.Business.RowCreator creator)
      {
        return new dorbenor.general.place.Model.DodatekPodstawa(creator);
      }

      [global::Soneta.Langs.TranslateIgnoreAttribute]
      protected sealed override void PrepareNames(System.Text.StringBuilder names, string divider)
      {
        names.Append(divider);
        names.Append("Guid");
        names.Append(divider);
        names.Append("ElementWyplaty");
        names.Append(divider);
        names.Append("ElementWliczany");
      }

      #region Key ElementWyplatyRelation
      
      public class ElementWyplatyRelation : Soneta.Business.Key<dorbenor.general.place.Model.DodatekPodstawa>
      {
        internal ElementWyplatyRelation(Soneta.Business.Table table) : base(table){}

        protected override object[] GetData(Soneta.Business.Row row, Soneta.Business.Record rec)
        {
          return new object[] {((PlaceGeneralModule.DodatekPodstawaRecord)(rec)).ElementWyplaty, 
row.ID
};
        }
      
        public Soneta.Business.SubTable<dorbenor.general.place.Model.DodatekPodstawa> this[Soneta.Place.DefinicjaElementu elementwyplaty]
        {
          get
          {
            return new Soneta.Business.SubTable<dorbenor.general.place.Model.DodatekPodstawa>(this, elementwyplaty);
          }
        }
      }
      #endregion Key ElementWyplatyRelation

      
      #region Key ElementWliczanyRelation
      
      public class ElementWliczanyRelation : Soneta.Business.Key<dorbenor.general.place.Model.DodatekPodstawa>
      {
        internal ElementWliczanyRelation(Soneta.Business.Table table) : base(table){}

        protected override object[] GetData(Soneta.Business.Row row, Soneta.Business.Record rec)
        {
          return new object[] {((PlaceGeneralModule.DodatekPodstawaRecord)(rec)).ElementWliczany, 
row.ID
};
        }
      
        public Soneta.Business.SubTable<dorbenor.general.place.Model.DodatekPodstawa> this[Soneta.Place.DefinicjaElementu elementwliczany]
        {
          get
          {
            return new Soneta.Business.SubTable<dorbenor.general.place.Model.DodatekPodstawa>(this, elementwliczany);
          }
        }
      }
      #endregion Key ElementWliczanyRelation

    }
    #endregion DodatekPodstawaTable
    
    #region DodatekPodstawaRow
    [Caption("Dodatki do podstawy składnika")]
    public abstract partial class DodatekPodstawaRow : Soneta.Business.GuidedRow
    {
      private PlaceGeneralModule.DodatekPodstawaRecord record;
      protected override void AssignRecord(Soneta.Business.Record rec)
      {
        this.record = (PlaceGeneralModule.DodatekPodstawaRecord) rec;
      }      
      protected DodatekPodstawaRow(Soneta.Business.RowCreator creator) : base(false) {
      }
      protected DodatekPodstawaRow([Soneta.Business.Required]
Soneta.Place.DefinicjaElementu elementwyplaty) : base(true) {
        if (elementwyplaty == null)
        {
          throw new Soneta.Business.RequiredException(this, "ElementWyplaty");
        }
        this.GetRecord();
        this.record.ElementWyplaty = elementwyplaty;
      }

      protected override Soneta.Business.Row PrimaryRow
      {
        get
        {
          return null;
        }
      }
      
      [
Description("Definicja elementu wypłaty"),
Category("Ogólne"),
Required]
public virtual Soneta.Place.DefinicjaElementu ElementWyplaty {
        get
        {
          if (this.record == null)                GetRecord(); return (Soneta.Place.DefinicjaElementu) this.GetRowReference(ref this.record.ElementWyplaty);
        }
      }
      public bool IsReadOnlyElementWyplaty()
      {
        return this.IsReadOnly() || !this.AllowsEditImportantFields("ElementWyplaty");
      }
      [
Description("Definicja elementu wypłaty wliczana do podstawy"),
Category("Ogólne"),
Required]
public virtual Soneta.Place.DefinicjaElementu ElementWliczany {
        get
        {
          if (this.record == null)                GetRecord(); return (Soneta.Place.DefinicjaElementu) this.GetRowReference(ref this.record.ElementWliczany);
        }
        set
        {
          RowDelegate<PlaceGeneralModule.DodatekPodstawaRow, Soneta.Place.DefinicjaElementu> handlerPtr = PlaceGeneralModule.DodatekPodstawaSchema.ElementWliczanyBeforeEdit;
          if (handlerPtr != null) handlerPtr(this, ref value);
          this.GetEdit(this.record == null, false);
          if (value == null)
          {
            throw new Soneta.Business.RequiredException(this, "ElementWliczany");
          }

          if (this.AllowsEditImportantFields("ElementWliczany") == false)
          {
            throw new Soneta.Business.ColReadOnlyException(this, "ElementWliczany");
          }
          this.record.ElementWliczany = value;
          if (this.State != Soneta.Business.RowState.None)
          {
            this.ResyncSet(PlaceGeneralModule.keyInfoDodatekPodstawaElementWliczany);
            if (this.State == Soneta.Business.RowState.Modified)
            {
              this.Session.Verifiers.Add(new Soneta.Business.ImportantColumnVerifier<dorbenor.general.place.Model.DodatekPodstawa>((dorbenor.general.place.Model.DodatekPodstawa) this, "ElementWliczany"));
            }
          }

          RowDelegate<PlaceGeneralModule.DodatekPodstawaRow> handlerPtr2 = PlaceGeneralModule.DodatekPodstawaSchema.ElementWliczanyAfterEdit;
          if (handlerPtr2 != null) handlerPtr2(this);
        }
      }
      public bool IsReadOnlyElementWliczany()
      {
        return this.IsReadOnly() || !this.AllowsEditImportantFields("ElementWliczany");
      }
      [Browsable(false)]
      public dorbenor.general.place.Model.DodatkiPodstawa Table
      {
        get
        {
          return (dorbenor.general.place.Model.DodatkiPodstawa) base.Table;
        }
      }
    
      
      [Browsable(false)]
public PlaceGeneralModule Module {
        get
        {
          return Table.Module;
        }
      }

      protected override Soneta.Business.App.TableInfo TableInfo
      {
        get
        {
          return DodatkiPodstawaTableInfo;
        }
      }

      public sealed override Soneta.Business.AccessRights GetObjectRight()
      {
        Soneta.Business.AccessRights result = CalcObjectRight();
        RowAccessRightsDelegate<PlaceGeneralModule.DodatekPodstawaRow> handlerPtr = PlaceGeneralModule.DodatekPodstawaSchema.OnCalcObjectRight;
        if (handlerPtr != null) handlerPtr(this, ref result);
        return result;
      }

      protected sealed override Soneta.Business.AccessRights GetParentsObjectRight()
      {
        Soneta.Business.AccessRights result = CalcParentsObjectRight();
        RowAccessRightsDelegate<PlaceGeneralModule.DodatekPodstawaRow> handlerPtr = PlaceGeneralModule.DodatekPodstawaSchema.OnCalcParentsObjectRight;
        if (handlerPtr != null) handlerPtr(this, ref result);
        return result;
      }
      
      protected override bool CalcReadOnly()
      {
        bool result = false;
        RowReadOnlyDelegate<PlaceGeneralModule.DodatekPodstawaRow> handlerPtr = PlaceGeneralModule.DodatekPodstawaSchema.OnCalcReadOnly;
        if (handlerPtr != null) handlerPtr(this, ref result);
        return result;
      }      
      protected override void OnAdded()
      {
        base.OnAdded();
        this.Session.Verifiers.Add(new ElementWliczanyRequiredVerifier(this));
        RowDelegate<PlaceGeneralModule.DodatekPodstawaRow> handlerPtr = PlaceGeneralModule.DodatekPodstawaSchema.OnAdded;
        if (handlerPtr != null) handlerPtr(this);
      }
      protected override void OnLoaded()
      {
        base.OnLoaded();
        RowDelegate<PlaceGeneralModule.DodatekPodstawaRow> handlerPtr = PlaceGeneralModule.DodatekPodstawaSchema.OnLoaded;
        if (handlerPtr != null) handlerPtr(this);
      }
      protected override void OnEditing()
      {
        base.OnEditing();
        RowDelegate<PlaceGeneralModule.DodatekPodstawaRow> handlerPtr = PlaceGeneralModule.DodatekPodstawaSchema.OnEditing;
        if (handlerPtr != null) handlerPtr(this);
      }
      protected override void OnDeleting()
      {
        base.OnDeleting();
        RowDelegate<PlaceGeneralModule.DodatekPodstawaRow> handlerPtr = PlaceGeneralModule.DodatekPodstawaSchema.OnDeleting;
        if (handlerPtr != null) handlerPtr(this);
      }
      protected override void OnDeleted()
      {
        base.OnDeleted();
        RowDelegate<PlaceGeneralModule.DodatekPodstawaRow> handlerPtr = PlaceGeneralModule.DodatekPodstawaSchema.OnDeleted;
        if (handlerPtr != null) handlerPtr(this);
      }
      protected override void OnRepacked()
      {
        base.OnRepacked();
        RowDelegate<PlaceGeneralModule.DodatekPodstawaRow> handlerPtr = PlaceGeneralModule.DodatekPodstawaSchema.OnRepacked;
        if (handlerPtr != null) handlerPtr(this);
      }
    	private class ElementWliczanyRequiredVerifier : Soneta.Business.RequiredVerifier
        {
					internal ElementWliczanyRequiredVerifier(Soneta.Business.IRow row) : base(row, "ElementWliczany")
					{
					}
          
          protected override bool IsValid()
          {
            return ((DodatekPodstawaRow) this.Row).ElementWliczany != null;
          }
        }
    }
    #endregion DodatekPodstawaRow
    
    #region DodatekPodstawaRecord
  	public sealed class DodatekPodstawaRecord : Soneta.Business.GuidedRecord
    {
      [Soneta.Business.Required,
 Soneta.Business.ParentTable("DefinicjaElementu")]
public Soneta.Business.IRow ElementWyplaty;
      [Soneta.Business.Required,
 Soneta.Business.ParentTable("DefinicjaElementu")]
public Soneta.Business.IRow ElementWliczany;
      public override Soneta.Business.Record Clone()
      {
        return (PlaceGeneralModule.DodatekPodstawaRecord) base.MemberwiseClone();
      }

      public override void Load(Soneta.Business.RecordReader creator)
      {
        this.Guid = creator.Read_guid();
        this.ElementWyplaty = creator.Read_Row("DefElementow");
        this.ElementWliczany = creator.Read_Row("DefElementow");
      }
	  }
    #endregion DodatekPodstawaRecord
    #region DodatekPodstawaSchema
    public static class DodatekPodstawaSchema
    {
      internal static RowDelegate<PlaceGeneralModule.DodatekPodstawaRow, Soneta.Place.DefinicjaElementu> ElementWliczanyBeforeEdit;
      public static void AddElementWliczanyBeforeEdit(RowDelegate<PlaceGeneralModule.DodatekPodstawaRow, Soneta.Place.DefinicjaElementu> value)
        {
          ElementWliczanyBeforeEdit = (RowDelegate<PlaceGeneralModule.DodatekPodstawaRow, Soneta.Place.DefinicjaElementu>)System.Delegate.Combine(ElementWliczanyBeforeEdit, value);
        }
      internal static RowDelegate<PlaceGeneralModule.DodatekPodstawaRow> ElementWliczanyAfterEdit;
      public static void AddElementWliczanyAfterEdit(RowDelegate<PlaceGeneralModule.DodatekPodstawaRow> value)
        {
          ElementWliczanyAfterEdit = (RowDelegate<PlaceGeneralModule.DodatekPodstawaRow>)System.Delegate.Combine(ElementWliczanyAfterEdit, value);
        }
      internal static RowDelegate<PlaceGeneralModule.DodatekPodstawaRow> OnLoaded;
      public static void AddOnLoaded(RowDelegate<PlaceGeneralModule.DodatekPodstawaRow> value)
        {
          OnLoaded = (RowDelegate<PlaceGeneralModule.DodatekPodstawaRow>)System.Delegate.Combine(OnLoaded, value);
        }
      internal static RowDelegate<PlaceGeneralModule.DodatekPodstawaRow> OnAdded;
      public static void AddOnAdded(RowDelegate<PlaceGeneralModule.DodatekPodstawaRow> value)
        {
          OnAdded = (RowDelegate<PlaceGeneralModule.DodatekPodstawaRow>)System.Delegate.Combine(OnAdded, value);
        }
      internal static RowDelegate<PlaceGeneralModule.DodatekPodstawaRow> OnEditing;
      public static void AddOnEditing(RowDelegate<PlaceGeneralModule.DodatekPodstawaRow> value)
        {
          OnEditing = (RowDelegate<PlaceGeneralModule.DodatekPodstawaRow>)System.Delegate.Combine(OnEditing, value);
        }
      internal static RowDelegate<PlaceGeneralModule.DodatekPodstawaRow> OnDeleting;
      public static void AddOnDeleting(RowDelegate<PlaceGeneralModule.DodatekPodstawaRow> value)
        {
          OnDeleting = (RowDelegate<PlaceGeneralModule.DodatekPodstawaRow>)System.Delegate.Combine(OnDeleting, value);
        }
      internal static RowDelegate<PlaceGeneralModule.DodatekPodstawaRow> OnDeleted;
      public static void AddOnDeleted(RowDelegate<PlaceGeneralModule.DodatekPodstawaRow> value)
        {
          OnDeleted = (RowDelegate<PlaceGeneralModule.DodatekPodstawaRow>)System.Delegate.Combine(OnDeleted, value);
        }
      internal static RowDelegate<PlaceGeneralModule.DodatekPodstawaRow> OnRepacked;
      public static void AddOnRepacked(RowDelegate<PlaceGeneralModule.DodatekPodstawaRow> value)
        {
          OnRepacked = (RowDelegate<PlaceGeneralModule.DodatekPodstawaRow>)System.Delegate.Combine(OnRepacked, value);
        }
        
      internal static RowAccessRightsDelegate<PlaceGeneralModule.DodatekPodstawaRow> OnCalcObjectRight;
      public static void AddOnCalcObjectRight(RowAccessRightsDelegate<PlaceGeneralModule.DodatekPodstawaRow> value)
      {
        OnCalcObjectRight = (RowAccessRightsDelegate<PlaceGeneralModule.DodatekPodstawaRow>) System.Delegate.Combine(OnCalcObjectRight, value);
      }
      
      internal static RowAccessRightsDelegate<PlaceGeneralModule.DodatekPodstawaRow> OnCalcParentsObjectRight;
      public static void AddOnCalcParentsObjectRight(RowAccessRightsDelegate<PlaceGeneralModule.DodatekPodstawaRow> value)
      {
        OnCalcParentsObjectRight = (RowAccessRightsDelegate<PlaceGeneralModule.DodatekPodstawaRow>) System.Delegate.Combine(OnCalcParentsObjectRight, value);
      }

      internal static RowReadOnlyDelegate<PlaceGeneralModule.DodatekPodstawaRow> OnCalcReadOnly;
      public static void AddOnCalcReadOnly(RowReadOnlyDelegate<PlaceGeneralModule.DodatekPodstawaRow> value)
      {
        OnCalcReadOnly = (RowReadOnlyDelegate<PlaceGeneralModule.DodatekPodstawaRow>) System.Delegate.Combine(OnCalcReadOnly, value);
      }
    }
    #endregion DodatekPodstawaSchema
}

	
	[System.CodeDom.Compiler.GeneratedCode("Soneta.CodeGenerators", "4")]
  public static class StaticsPlaceGeneralModule
  {
    #region Statics
    public static PlaceGeneralModule GetPlaceGeneral(this Session session)
    {
      return PlaceGeneralModule.GetInstance(session);
    }
    #endregion Statics
    #region DodatekPodstawaModify
    /// <summary>
    ///  Wykonuje akcję na rekordzie bazy danych zadanego wiersza.
    /// </summary>
    /// <typeparam name="TResult">generyczny typ odpowiedzi.</typeparam>
    /// <param name="row">wiersz bazy danych.</param>
    /// <param name="action">akcja wykonywana na rekordzie.</param>
    /// <returns>Obiekt  generyczny będący odpowiedzią wywołania.</returns>
    public static TResult Record<TResult>(this Soneta.Business.IRecordInvoker<dorbenor.general.place.Model.DodatekPodstawa, TResult> row, System.Action<PlaceGeneralModule.DodatekPodstawaRecord> action)
    {
      return row.InvokeAction(action, delegate(Soneta.Business.Record rec, System.Delegate act){ ((System.Action<PlaceGeneralModule.DodatekPodstawaRecord>)act)((PlaceGeneralModule.DodatekPodstawaRecord)rec); });
    }
    #endregion DodatekPodstawaModify
  }
}
