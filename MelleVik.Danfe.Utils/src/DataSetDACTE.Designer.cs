namespace MelleVik.Danfe.Utils {
    public partial class DataSetDACTE : System.Data.DataSet {

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        internal void InitVars(bool initTable) {
            this.tableIdentificacaoCTe = ((IdentificacaoCTeDataTable)(base.Tables["IdentificacaoCTe"]));
            if ((initTable == true)) {
                if ((this.tableIdentificacaoCTe != null)) {
                    this.tableIdentificacaoCTe.InitVars();
                }
            }
            this.tableTomadorCTe = ((TomadorCTeDataTable)(base.Tables["TomadorCTe"]));
            if ((initTable == true)) {
                if ((this.tableTomadorCTe != null)) {
                    this.tableTomadorCTe.InitVars();
                }
            }
            this.tableInfCompl = ((InfComplDataTable)(base.Tables["InfCompl"]));
            if ((initTable == true)) {
                if ((this.tableInfCompl != null)) {
                    this.tableInfCompl.InitVars();
                }
            }
            this.tableEntrega = ((EntregaDataTable)(base.Tables["Entrega"]));
            if ((initTable == true)) {
                if ((this.tableEntrega != null)) {
                    this.tableEntrega.InitVars();
                }
            }
            this.tableObsCont = ((ObsContDataTable)(base.Tables["ObsCont"]));
            if ((initTable == true)) {
                if ((this.tableObsCont != null)) {
                    this.tableObsCont.InitVars();
                }
            }
            this.tableEmitenteCTe = ((EmitenteCTeDataTable)(base.Tables["EmitenteCTe"]));
            if ((initTable == true)) {
                if ((this.tableEmitenteCTe != null)) {
                    this.tableEmitenteCTe.InitVars();
                }
            }
            this.tableRemetenteCTe = ((RemetenteCTeDataTable)(base.Tables["RemetenteCTe"]));
            if ((initTable == true)) {
                if ((this.tableRemetenteCTe != null)) {
                    this.tableRemetenteCTe.InitVars();
                }
            }
            this.tableExpedidorCTe = ((ExpedidorCTeDataTable)(base.Tables["ExpedidorCTe"]));
            if ((initTable == true)) {
                if ((this.tableExpedidorCTe != null)) {
                    this.tableExpedidorCTe.InitVars();
                }
            }
            this.tableRecebedorCTe = ((RecebedorCTeDataTable)(base.Tables["RecebedorCTe"]));
            if ((initTable == true)) {
                if ((this.tableRecebedorCTe != null)) {
                    this.tableRecebedorCTe.InitVars();
                }
            }
            this.tableDestinatarioCTe = ((DestinatarioCTeDataTable)(base.Tables["DestinatarioCTe"]));
            if ((initTable == true)) {
                if ((this.tableDestinatarioCTe != null)) {
                    this.tableDestinatarioCTe.InitVars();
                }
            }
            this.tableValoresPrestacaoCTe = ((ValoresPrestacaoCTeDataTable)(base.Tables["ValoresPrestacaoCTe"]));
            if ((initTable == true)) {
                if ((this.tableValoresPrestacaoCTe != null)) {
                    this.tableValoresPrestacaoCTe.InitVars();
                }
            }
            this.tableComponentesCTe = ((ComponentesCTeDataTable)(base.Tables["ComponentesCTe"]));
            if ((initTable == true)) {
                if ((this.tableComponentesCTe != null)) {
                    this.tableComponentesCTe.InitVars();
                }
            }
            this.tableImpostosCTe = ((ImpostosCTeDataTable)(base.Tables["ImpostosCTe"]));
            if ((initTable == true)) {
                if ((this.tableImpostosCTe != null)) {
                    this.tableImpostosCTe.InitVars();
                }
            }
            this.tableInfCTeNormal = ((InfCTeNormalDataTable)(base.Tables["InfCTeNormal"]));
            if ((initTable == true)) {
                if ((this.tableInfCTeNormal != null)) {
                    this.tableInfCTeNormal.InitVars();
                }
            }
            this.tableInfoCargasCTe = ((InfoCargasCTeDataTable)(base.Tables["InfoCargasCTe"]));
            if ((initTable == true)) {
                if ((this.tableInfoCargasCTe != null)) {
                    this.tableInfoCargasCTe.InitVars();
                }
            }
            this.tableInfNFeCTe = ((InfNFeCTeDataTable)(base.Tables["InfNFeCTe"]));
            if ((initTable == true)) {
                if ((this.tableInfNFeCTe != null)) {
                    this.tableInfNFeCTe.InitVars();
                }
            }
            this.tableAutorizacaoCTe = ((AutorizacaoCTeDataTable)(base.Tables["AutorizacaoCTe"]));
            if ((initTable == true)) {
                if ((this.tableAutorizacaoCTe != null)) {
                    this.tableAutorizacaoCTe.InitVars();
                }
            }
            this.tableSeguroCTe = ((SeguroCTeDataTable)(base.Tables["SeguroCTe"]));
            if ((initTable == true)) {
                if ((this.tableSeguroCTe != null)) {
                    this.tableSeguroCTe.InitVars();
                }
            }
            this.relationIdentificacaoCTe_TomadorCTe = this.Relations["IdentificacaoCTe_TomadorCTe"];
            this.relationIdentificacaoCTe_InfCompl = this.Relations["IdentificacaoCTe_InfCompl"];
            this.relationIdentificacaoCTe_Entrega = this.Relations["IdentificacaoCTe_Entrega"];
            this.relationIdentificacaoCTe_ObsCont = this.Relations["IdentificacaoCTe_ObsCont"];
            this.relationIdentificacaoCTe_EmitenteCTe = this.Relations["IdentificacaoCTe_EmitenteCTe"];
            this.relationIdentificacaoCTe_RemetenteCTe = this.Relations["IdentificacaoCTe_RemetenteCTe"];
            this.relationIdentificacaoCTe_ExpedidorCTe = this.Relations["IdentificacaoCTe_ExpedidorCTe"];
            this.relationIdentificacaoCTe_RecebedorCTe = this.Relations["IdentificacaoCTe_RecebedorCTe"];
            this.relationIdentificacaoCTe_DestinatarioCTe = this.Relations["IdentificacaoCTe_DestinatarioCTe"];
            this.relationIdentificacaoCTe_ValoresPrestacaoCTe = this.Relations["IdentificacaoCTe_ValoresPrestacaoCTe"];
            this.relationIdentificacaoCTe_ComponentesCTe = this.Relations["IdentificacaoCTe_ComponentesCTe"];
            this.relationIdentificacaoCTe_ImpostosCTe = this.Relations["IdentificacaoCTe_ImpostosCTe"];
            this.relationIdentificacaoCTe_InfCTeNormal = this.Relations["IdentificacaoCTe_InfCTeNormal"];
            this.relationIdentificacaoCTe_InfoCargasCTe = this.Relations["IdentificacaoCTe_InfoCargasCTe"];
            this.relationIdentificacaoCTe_InfNFeCTe = this.Relations["IdentificacaoCTe_InfNFeCTe"];
            this.relationIdentificacaoCTe_AutorizacaoCTe = this.Relations["IdentificacaoCTe_AutorizacaoCTe"];
            this.relationIdentificacaoCTe_SeguroCTe = this.Relations["IdentificacaoCTe_SeguroCTe"];
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        private void InitClass() {
            this.DataSetName = "DataSetDACTE";
            this.Prefix = "";
            this.Namespace = "http://tempuri.org/DataSetDACTE.xsd";
            this.EnforceConstraints = true;
            this.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            this.tableIdentificacaoCTe = new IdentificacaoCTeDataTable();
            base.Tables.Add(this.tableIdentificacaoCTe);
            this.tableTomadorCTe = new TomadorCTeDataTable();
            base.Tables.Add(this.tableTomadorCTe);
            this.tableInfCompl = new InfComplDataTable();
            base.Tables.Add(this.tableInfCompl);
            this.tableEntrega = new EntregaDataTable();
            base.Tables.Add(this.tableEntrega);
            this.tableObsCont = new ObsContDataTable();
            base.Tables.Add(this.tableObsCont);
            this.tableEmitenteCTe = new EmitenteCTeDataTable();
            base.Tables.Add(this.tableEmitenteCTe);
            this.tableRemetenteCTe = new RemetenteCTeDataTable();
            base.Tables.Add(this.tableRemetenteCTe);
            this.tableExpedidorCTe = new ExpedidorCTeDataTable();
            base.Tables.Add(this.tableExpedidorCTe);
            this.tableRecebedorCTe = new RecebedorCTeDataTable();
            base.Tables.Add(this.tableRecebedorCTe);
            this.tableDestinatarioCTe = new DestinatarioCTeDataTable();
            base.Tables.Add(this.tableDestinatarioCTe);
            this.tableValoresPrestacaoCTe = new ValoresPrestacaoCTeDataTable();
            base.Tables.Add(this.tableValoresPrestacaoCTe);
            this.tableComponentesCTe = new ComponentesCTeDataTable();
            base.Tables.Add(this.tableComponentesCTe);
            this.tableImpostosCTe = new ImpostosCTeDataTable();
            base.Tables.Add(this.tableImpostosCTe);
            this.tableInfCTeNormal = new InfCTeNormalDataTable();
            base.Tables.Add(this.tableInfCTeNormal);
            this.tableInfoCargasCTe = new InfoCargasCTeDataTable();
            base.Tables.Add(this.tableInfoCargasCTe);
            this.tableInfNFeCTe = new InfNFeCTeDataTable();
            base.Tables.Add(this.tableInfNFeCTe);
            this.tableAutorizacaoCTe = new AutorizacaoCTeDataTable();
            base.Tables.Add(this.tableAutorizacaoCTe);
            this.tableSeguroCTe = new SeguroCTeDataTable();
            base.Tables.Add(this.tableSeguroCTe);
            System.Data.ForeignKeyConstraint fkc_IdentificacaoCTe_TomadorCTe = new System.Data.ForeignKeyConstraint("IdentificacaoCTe_TomadorCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableTomadorCTe.IdCTeColumn});
            fkc_IdentificacaoCTe_TomadorCTe.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc_IdentificacaoCTe_TomadorCTe.DeleteRule = System.Data.Rule.Cascade;
            fkc_IdentificacaoCTe_TomadorCTe.UpdateRule = System.Data.Rule.Cascade;
            this.tableTomadorCTe.Constraints.Add(fkc_IdentificacaoCTe_TomadorCTe);
            System.Data.ForeignKeyConstraint fkc_IdentificacaoCTe_InfCompl = new System.Data.ForeignKeyConstraint("IdentificacaoCTe_InfCompl", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableInfCompl.IdCTeColumn});
            fkc_IdentificacaoCTe_InfCompl.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc_IdentificacaoCTe_InfCompl.DeleteRule = System.Data.Rule.Cascade;
            fkc_IdentificacaoCTe_InfCompl.UpdateRule = System.Data.Rule.Cascade;
            this.tableInfCompl.Constraints.Add(fkc_IdentificacaoCTe_InfCompl);
            System.Data.ForeignKeyConstraint fkc_IdentificacaoCTe_Entrega = new System.Data.ForeignKeyConstraint("IdentificacaoCTe_Entrega", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableEntrega.IdCTeColumn});
            fkc_IdentificacaoCTe_Entrega.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc_IdentificacaoCTe_Entrega.DeleteRule = System.Data.Rule.Cascade;
            fkc_IdentificacaoCTe_Entrega.UpdateRule = System.Data.Rule.Cascade;
            this.tableEntrega.Constraints.Add(fkc_IdentificacaoCTe_Entrega);
            System.Data.ForeignKeyConstraint fkc_IdentificacaoCTe_ObsCont = new System.Data.ForeignKeyConstraint("IdentificacaoCTe_ObsCont", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableObsCont.IdCTeColumn});
            fkc_IdentificacaoCTe_ObsCont.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc_IdentificacaoCTe_ObsCont.DeleteRule = System.Data.Rule.Cascade;
            fkc_IdentificacaoCTe_ObsCont.UpdateRule = System.Data.Rule.Cascade;
            this.tableObsCont.Constraints.Add(fkc_IdentificacaoCTe_ObsCont);
            System.Data.ForeignKeyConstraint fkc_IdentificacaoCTe_EmitenteCTe = new System.Data.ForeignKeyConstraint("IdentificacaoCTe_EmitenteCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableEmitenteCTe.IdCTeColumn});
            fkc_IdentificacaoCTe_EmitenteCTe.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc_IdentificacaoCTe_EmitenteCTe.DeleteRule = System.Data.Rule.Cascade;
            fkc_IdentificacaoCTe_EmitenteCTe.UpdateRule = System.Data.Rule.Cascade;
            this.tableEmitenteCTe.Constraints.Add(fkc_IdentificacaoCTe_EmitenteCTe);
            System.Data.ForeignKeyConstraint fkc_IdentificacaoCTe_RemetenteCTe = new System.Data.ForeignKeyConstraint("IdentificacaoCTe_RemetenteCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableRemetenteCTe.IdCTeColumn});
            fkc_IdentificacaoCTe_RemetenteCTe.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc_IdentificacaoCTe_RemetenteCTe.DeleteRule = System.Data.Rule.Cascade;
            fkc_IdentificacaoCTe_RemetenteCTe.UpdateRule = System.Data.Rule.Cascade;
            this.tableRemetenteCTe.Constraints.Add(fkc_IdentificacaoCTe_RemetenteCTe);
            System.Data.ForeignKeyConstraint fkc_IdentificacaoCTe_ExpedidorCTe = new System.Data.ForeignKeyConstraint("IdentificacaoCTe_ExpedidorCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableExpedidorCTe.IdCTeColumn});
            fkc_IdentificacaoCTe_ExpedidorCTe.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc_IdentificacaoCTe_ExpedidorCTe.DeleteRule = System.Data.Rule.Cascade;
            fkc_IdentificacaoCTe_ExpedidorCTe.UpdateRule = System.Data.Rule.Cascade;
            this.tableExpedidorCTe.Constraints.Add(fkc_IdentificacaoCTe_ExpedidorCTe);
            System.Data.ForeignKeyConstraint fkc_IdentificacaoCTe_RecebedorCTe = new System.Data.ForeignKeyConstraint("IdentificacaoCTe_RecebedorCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableRecebedorCTe.IdCTeColumn});
            fkc_IdentificacaoCTe_RecebedorCTe.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc_IdentificacaoCTe_RecebedorCTe.DeleteRule = System.Data.Rule.Cascade;
            fkc_IdentificacaoCTe_RecebedorCTe.UpdateRule = System.Data.Rule.Cascade;
            this.tableRecebedorCTe.Constraints.Add(fkc_IdentificacaoCTe_RecebedorCTe);
            System.Data.ForeignKeyConstraint fkc_IdentificacaoCTe_DestinatarioCTe = new System.Data.ForeignKeyConstraint("IdentificacaoCTe_DestinatarioCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableDestinatarioCTe.IdCTeColumn});
            fkc_IdentificacaoCTe_DestinatarioCTe.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc_IdentificacaoCTe_DestinatarioCTe.DeleteRule = System.Data.Rule.Cascade;
            fkc_IdentificacaoCTe_DestinatarioCTe.UpdateRule = System.Data.Rule.Cascade;
            this.tableDestinatarioCTe.Constraints.Add(fkc_IdentificacaoCTe_DestinatarioCTe);
            System.Data.ForeignKeyConstraint fkc_IdentificacaoCTe_ValoresPrestacaoCTe = new System.Data.ForeignKeyConstraint("IdentificacaoCTe_ValoresPrestacaoCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableValoresPrestacaoCTe.IdCTeColumn});
            fkc_IdentificacaoCTe_ValoresPrestacaoCTe.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc_IdentificacaoCTe_ValoresPrestacaoCTe.DeleteRule = System.Data.Rule.Cascade;
            fkc_IdentificacaoCTe_ValoresPrestacaoCTe.UpdateRule = System.Data.Rule.Cascade;
            this.tableValoresPrestacaoCTe.Constraints.Add(fkc_IdentificacaoCTe_ValoresPrestacaoCTe);
            System.Data.ForeignKeyConstraint fkc_IdentificacaoCTe_ComponentesCTe = new System.Data.ForeignKeyConstraint("IdentificacaoCTe_ComponentesCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableComponentesCTe.IdCTeColumn});
            fkc_IdentificacaoCTe_ComponentesCTe.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc_IdentificacaoCTe_ComponentesCTe.DeleteRule = System.Data.Rule.Cascade;
            fkc_IdentificacaoCTe_ComponentesCTe.UpdateRule = System.Data.Rule.Cascade;
            this.tableComponentesCTe.Constraints.Add(fkc_IdentificacaoCTe_ComponentesCTe);
            System.Data.ForeignKeyConstraint fkc_IdentificacaoCTe_ImpostosCTe = new System.Data.ForeignKeyConstraint("IdentificacaoCTe_ImpostosCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableImpostosCTe.IdCTeColumn});
            fkc_IdentificacaoCTe_ImpostosCTe.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc_IdentificacaoCTe_ImpostosCTe.DeleteRule = System.Data.Rule.Cascade;
            fkc_IdentificacaoCTe_ImpostosCTe.UpdateRule = System.Data.Rule.Cascade;
            this.tableImpostosCTe.Constraints.Add(fkc_IdentificacaoCTe_ImpostosCTe);
            System.Data.ForeignKeyConstraint fkc_IdentificacaoCTe_InfCTeNormal = new System.Data.ForeignKeyConstraint("IdentificacaoCTe_InfCTeNormal", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableInfCTeNormal.IdCTeColumn});
            fkc_IdentificacaoCTe_InfCTeNormal.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc_IdentificacaoCTe_InfCTeNormal.DeleteRule = System.Data.Rule.Cascade;
            fkc_IdentificacaoCTe_InfCTeNormal.UpdateRule = System.Data.Rule.Cascade;
            this.tableInfCTeNormal.Constraints.Add(fkc_IdentificacaoCTe_InfCTeNormal);
            System.Data.ForeignKeyConstraint fkc_IdentificacaoCTe_InfoCargasCTe = new System.Data.ForeignKeyConstraint("IdentificacaoCTe_InfoCargasCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableInfoCargasCTe.IdCTeColumn});
            fkc_IdentificacaoCTe_InfoCargasCTe.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc_IdentificacaoCTe_InfoCargasCTe.DeleteRule = System.Data.Rule.Cascade;
            fkc_IdentificacaoCTe_InfoCargasCTe.UpdateRule = System.Data.Rule.Cascade;
            this.tableInfoCargasCTe.Constraints.Add(fkc_IdentificacaoCTe_InfoCargasCTe);
            System.Data.ForeignKeyConstraint fkc_IdentificacaoCTe_InfNFeCTe = new System.Data.ForeignKeyConstraint("IdentificacaoCTe_InfNFeCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableInfNFeCTe.IdCTeColumn});
            fkc_IdentificacaoCTe_InfNFeCTe.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc_IdentificacaoCTe_InfNFeCTe.DeleteRule = System.Data.Rule.Cascade;
            fkc_IdentificacaoCTe_InfNFeCTe.UpdateRule = System.Data.Rule.Cascade;
            this.tableInfNFeCTe.Constraints.Add(fkc_IdentificacaoCTe_InfNFeCTe);
            System.Data.ForeignKeyConstraint fkc_IdentificacaoCTe_AutorizacaoCTe = new System.Data.ForeignKeyConstraint("IdentificacaoCTe_AutorizacaoCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableAutorizacaoCTe.IdCTeColumn});
            fkc_IdentificacaoCTe_AutorizacaoCTe.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc_IdentificacaoCTe_AutorizacaoCTe.DeleteRule = System.Data.Rule.Cascade;
            fkc_IdentificacaoCTe_AutorizacaoCTe.UpdateRule = System.Data.Rule.Cascade;
            this.tableAutorizacaoCTe.Constraints.Add(fkc_IdentificacaoCTe_AutorizacaoCTe);
            System.Data.ForeignKeyConstraint fkc_IdentificacaoCTe_SeguroCTe = new System.Data.ForeignKeyConstraint("IdentificacaoCTe_SeguroCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableSeguroCTe.IdCTeColumn});
            fkc_IdentificacaoCTe_SeguroCTe.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc_IdentificacaoCTe_SeguroCTe.DeleteRule = System.Data.Rule.Cascade;
            fkc_IdentificacaoCTe_SeguroCTe.UpdateRule = System.Data.Rule.Cascade;
            this.tableSeguroCTe.Constraints.Add(fkc_IdentificacaoCTe_SeguroCTe);
            this.relationIdentificacaoCTe_TomadorCTe = new System.Data.DataRelation("IdentificacaoCTe_TomadorCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableTomadorCTe.IdCTeColumn}, false);
            this.Relations.Add(this.relationIdentificacaoCTe_TomadorCTe);
            this.relationIdentificacaoCTe_InfCompl = new System.Data.DataRelation("IdentificacaoCTe_InfCompl", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableInfCompl.IdCTeColumn}, false);
            this.Relations.Add(this.relationIdentificacaoCTe_InfCompl);
            this.relationIdentificacaoCTe_Entrega = new System.Data.DataRelation("IdentificacaoCTe_Entrega", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableEntrega.IdCTeColumn}, false);
            this.Relations.Add(this.relationIdentificacaoCTe_Entrega);
            this.relationIdentificacaoCTe_ObsCont = new System.Data.DataRelation("IdentificacaoCTe_ObsCont", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableObsCont.IdCTeColumn}, false);
            this.Relations.Add(this.relationIdentificacaoCTe_ObsCont);
            this.relationIdentificacaoCTe_EmitenteCTe = new System.Data.DataRelation("IdentificacaoCTe_EmitenteCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableEmitenteCTe.IdCTeColumn}, false);
            this.Relations.Add(this.relationIdentificacaoCTe_EmitenteCTe);
            this.relationIdentificacaoCTe_RemetenteCTe = new System.Data.DataRelation("IdentificacaoCTe_RemetenteCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableRemetenteCTe.IdCTeColumn}, false);
            this.Relations.Add(this.relationIdentificacaoCTe_RemetenteCTe);
            this.relationIdentificacaoCTe_ExpedidorCTe = new System.Data.DataRelation("IdentificacaoCTe_ExpedidorCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableExpedidorCTe.IdCTeColumn}, false);
            this.Relations.Add(this.relationIdentificacaoCTe_ExpedidorCTe);
            this.relationIdentificacaoCTe_RecebedorCTe = new System.Data.DataRelation("IdentificacaoCTe_RecebedorCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableRecebedorCTe.IdCTeColumn}, false);
            this.Relations.Add(this.relationIdentificacaoCTe_RecebedorCTe);
            this.relationIdentificacaoCTe_DestinatarioCTe = new System.Data.DataRelation("IdentificacaoCTe_DestinatarioCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableDestinatarioCTe.IdCTeColumn}, false);
            this.Relations.Add(this.relationIdentificacaoCTe_DestinatarioCTe);
            this.relationIdentificacaoCTe_ValoresPrestacaoCTe = new System.Data.DataRelation("IdentificacaoCTe_ValoresPrestacaoCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableValoresPrestacaoCTe.IdCTeColumn}, false);
            this.Relations.Add(this.relationIdentificacaoCTe_ValoresPrestacaoCTe);
            this.relationIdentificacaoCTe_ComponentesCTe = new System.Data.DataRelation("IdentificacaoCTe_ComponentesCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableComponentesCTe.IdCTeColumn}, false);
            this.Relations.Add(this.relationIdentificacaoCTe_ComponentesCTe);
            this.relationIdentificacaoCTe_ImpostosCTe = new System.Data.DataRelation("IdentificacaoCTe_ImpostosCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableImpostosCTe.IdCTeColumn}, false);
            this.Relations.Add(this.relationIdentificacaoCTe_ImpostosCTe);
            this.relationIdentificacaoCTe_InfCTeNormal = new System.Data.DataRelation("IdentificacaoCTe_InfCTeNormal", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableInfCTeNormal.IdCTeColumn}, false);
            this.Relations.Add(this.relationIdentificacaoCTe_InfCTeNormal);
            this.relationIdentificacaoCTe_InfoCargasCTe = new System.Data.DataRelation("IdentificacaoCTe_InfoCargasCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableInfoCargasCTe.IdCTeColumn}, false);
            this.Relations.Add(this.relationIdentificacaoCTe_InfoCargasCTe);
            this.relationIdentificacaoCTe_InfNFeCTe = new System.Data.DataRelation("IdentificacaoCTe_InfNFeCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableInfNFeCTe.IdCTeColumn}, false);
            this.Relations.Add(this.relationIdentificacaoCTe_InfNFeCTe);
            this.relationIdentificacaoCTe_AutorizacaoCTe = new System.Data.DataRelation("IdentificacaoCTe_AutorizacaoCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableAutorizacaoCTe.IdCTeColumn}, false);
            this.Relations.Add(this.relationIdentificacaoCTe_AutorizacaoCTe);
            this.relationIdentificacaoCTe_SeguroCTe = new System.Data.DataRelation("IdentificacaoCTe_SeguroCTe", new System.Data.DataColumn[] {
                                this.tableIdentificacaoCTe.IdCteColumn}, new System.Data.DataColumn[] {
                                this.tableSeguroCTe.IdCTeColumn}, false);
            this.Relations.Add(this.relationIdentificacaoCTe_SeguroCTe);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        private bool ShouldSerializeIdentificacaoCTe() {
            return false;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        private bool ShouldSerializeTomadorCTe() {
            return false;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        private bool ShouldSerializeInfCompl() {
            return false;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        private bool ShouldSerializeEntrega() {
            return false;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        private bool ShouldSerializeObsCont() {
            return false;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        private bool ShouldSerializeEmitenteCTe() {
            return false;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        private bool ShouldSerializeRemetenteCTe() {
            return false;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        private bool ShouldSerializeExpedidorCTe() {
            return false;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        private bool ShouldSerializeRecebedorCTe() {
            return false;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        private bool ShouldSerializeDestinatarioCTe() {
            return false;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        private bool ShouldSerializeValoresPrestacaoCTe() {
            return false;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        private bool ShouldSerializeComponentesCTe() {
            return false;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        private bool ShouldSerializeImpostosCTe() {
            return false;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        private bool ShouldSerializeInfCTeNormal() {
            return false;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        private bool ShouldSerializeInfoCargasCTe() {
            return false;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        private bool ShouldSerializeInfNFeCTe() {
            return false;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        private bool ShouldSerializeAutorizacaoCTe() {
            return false;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        private bool ShouldSerializeSeguroCTe() {
            return false;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCode("System.Data.Design.TypedDataSetGenerator", "17.0.0.0")]
        private void SchemaChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e) {
            if ((e.Action == System.ComponentModel.CollectionChangeAction.Remove)) {
                this.InitVars();
            }
        }
    }
}
