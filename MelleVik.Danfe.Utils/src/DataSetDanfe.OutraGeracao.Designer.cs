namespace MelleVik.Danfe.Utils {
    
    
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    [global::System.Serializable()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedDataSetSchema")]
    [global::System.Xml.Serialization.XmlRootAttribute("DataSetDanfe")]
    [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.DataSet")]
    public partial class DataSetDanfe : global::System.Data.DataSet {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        internal void InitVars(bool initTable) {
            this.tableNotaFiscal = ((NotaFiscalDataTable)(base.Tables["NotaFiscal"]));
            if ((initTable == true)) {
                if ((this.tableNotaFiscal != null)) {
                    this.tableNotaFiscal.InitVars();
                }
            }
            this.tableIdentificacaoNF = ((IdentificacaoNFDataTable)(base.Tables["IdentificacaoNF"]));
            if ((initTable == true)) {
                if ((this.tableIdentificacaoNF != null)) {
                    this.tableIdentificacaoNF.InitVars();
                }
            }
            this.tableEmitente = ((EmitenteDataTable)(base.Tables["Emitente"]));
            if ((initTable == true)) {
                if ((this.tableEmitente != null)) {
                    this.tableEmitente.InitVars();
                }
            }
            this.tableDestinatario = ((DestinatarioDataTable)(base.Tables["Destinatario"]));
            if ((initTable == true)) {
                if ((this.tableDestinatario != null)) {
                    this.tableDestinatario.InitVars();
                }
            }
            this.tableLocalRetirada = ((LocalRetiradaDataTable)(base.Tables["LocalRetirada"]));
            if ((initTable == true)) {
                if ((this.tableLocalRetirada != null)) {
                    this.tableLocalRetirada.InitVars();
                }
            }
            this.tableLocalEntrega = ((LocalEntregaDataTable)(base.Tables["LocalEntrega"]));
            if ((initTable == true)) {
                if ((this.tableLocalEntrega != null)) {
                    this.tableLocalEntrega.InitVars();
                }
            }
            this.tableItens = ((ItensDataTable)(base.Tables["Itens"]));
            if ((initTable == true)) {
                if ((this.tableItens != null)) {
                    this.tableItens.InitVars();
                }
            }
            this.tableICMS = ((ICMSDataTable)(base.Tables["ICMS"]));
            if ((initTable == true)) {
                if ((this.tableICMS != null)) {
                    this.tableICMS.InitVars();
                }
            }
            this.tableTotalICMS = ((TotalICMSDataTable)(base.Tables["TotalICMS"]));
            if ((initTable == true)) {
                if ((this.tableTotalICMS != null)) {
                    this.tableTotalICMS.InitVars();
                }
            }
            this.tableTotalISSQN = ((TotalISSQNDataTable)(base.Tables["TotalISSQN"]));
            if ((initTable == true)) {
                if ((this.tableTotalISSQN != null)) {
                    this.tableTotalISSQN.InitVars();
                }
            }
            this.tableTotalRetencoes = ((TotalRetencoesDataTable)(base.Tables["TotalRetencoes"]));
            if ((initTable == true)) {
                if ((this.tableTotalRetencoes != null)) {
                    this.tableTotalRetencoes.InitVars();
                }
            }
            this.tableTransportadora = ((TransportadoraDataTable)(base.Tables["Transportadora"]));
            if ((initTable == true)) {
                if ((this.tableTransportadora != null)) {
                    this.tableTransportadora.InitVars();
                }
            }
            this.tableVolumes = ((VolumesDataTable)(base.Tables["Volumes"]));
            if ((initTable == true)) {
                if ((this.tableVolumes != null)) {
                    this.tableVolumes.InitVars();
                }
            }
            this.tableLacres = ((LacresDataTable)(base.Tables["Lacres"]));
            if ((initTable == true)) {
                if ((this.tableLacres != null)) {
                    this.tableLacres.InitVars();
                }
            }
            this.tableFatura = ((FaturaDataTable)(base.Tables["Fatura"]));
            if ((initTable == true)) {
                if ((this.tableFatura != null)) {
                    this.tableFatura.InitVars();
                }
            }
            this.tableDuplicatas = ((DuplicatasDataTable)(base.Tables["Duplicatas"]));
            if ((initTable == true)) {
                if ((this.tableDuplicatas != null)) {
                    this.tableDuplicatas.InitVars();
                }
            }
            this.tableInformacaoAdicional = ((InformacaoAdicionalDataTable)(base.Tables["InformacaoAdicional"]));
            if ((initTable == true)) {
                if ((this.tableInformacaoAdicional != null)) {
                    this.tableInformacaoAdicional.InitVars();
                }
            }
            this.tableObservacoes = ((ObservacoesDataTable)(base.Tables["Observacoes"]));
            if ((initTable == true)) {
                if ((this.tableObservacoes != null)) {
                    this.tableObservacoes.InitVars();
                }
            }
            this.tableExportacao = ((ExportacaoDataTable)(base.Tables["Exportacao"]));
            if ((initTable == true)) {
                if ((this.tableExportacao != null)) {
                    this.tableExportacao.InitVars();
                }
            }
            this.tableIPI = ((IPIDataTable)(base.Tables["IPI"]));
            if ((initTable == true)) {
                if ((this.tableIPI != null)) {
                    this.tableIPI.InitVars();
                }
            }
            this.relationFK_NotaFiscal_IdentificacaoNF = this.Relations["FK_NotaFiscal_IdentificacaoNF"];
            this.relationFK_NotaFiscal_Emitente = this.Relations["FK_NotaFiscal_Emitente"];
            this.relationFK_NotaFiscal_Destinatario = this.Relations["FK_NotaFiscal_Destinatario"];
            this.relationFK_NotaFiscal_LocalRetirada = this.Relations["FK_NotaFiscal_LocalRetirada"];
            this.relationFK_NotaFiscal_LocalEntrega = this.Relations["FK_NotaFiscal_LocalEntrega"];
            this.relationFK_Itens_ICMS = this.Relations["FK_Itens_ICMS"];
            this.relationFK_NotaFiscal_TotalICMS = this.Relations["FK_NotaFiscal_TotalICMS"];
            this.relationFK_NotaFiscal_TotalISSQN = this.Relations["FK_NotaFiscal_TotalISSQN"];
            this.relationFK_NotaFiscal_TotalRetencoes = this.Relations["FK_NotaFiscal_TotalRetencoes"];
            this.relationFK_NotaFiscal_Transportadora = this.Relations["FK_NotaFiscal_Transportadora"];
            this.relationFK_NotaFiscal_Volumes = this.Relations["FK_NotaFiscal_Volumes"];
            this.relationFK_Volumes_Lacres = this.Relations["FK_Volumes_Lacres"];
            this.relationFK_NotaFiscal_Fatura = this.Relations["FK_NotaFiscal_Fatura"];
            this.relationFK_NotaFiscal_Duplicatas = this.Relations["FK_NotaFiscal_Duplicatas"];
            this.relationFK_NotaFiscal_InformacaoAdicional = this.Relations["FK_NotaFiscal_InformacaoAdicional"];
            this.relationFK_NotaFiscal_Observacoes = this.Relations["FK_NotaFiscal_Observacoes"];
            this.relationFK_NotaFiscal_Exportacao = this.Relations["FK_NotaFiscal_Exportacao"];
            this.relationItens_IPI = this.Relations["Itens_IPI"];
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        private void InitClass() {
            this.DataSetName = "DataSetDanfe";
            this.Prefix = "";
            this.Namespace = "http://tempuri.org/DataSetDanfe.xsd";
            this.EnforceConstraints = true;
            this.SchemaSerializationMode = global::System.Data.SchemaSerializationMode.IncludeSchema;
            this.tableNotaFiscal = new NotaFiscalDataTable();
            base.Tables.Add(this.tableNotaFiscal);
            this.tableIdentificacaoNF = new IdentificacaoNFDataTable();
            base.Tables.Add(this.tableIdentificacaoNF);
            this.tableEmitente = new EmitenteDataTable();
            base.Tables.Add(this.tableEmitente);
            this.tableDestinatario = new DestinatarioDataTable();
            base.Tables.Add(this.tableDestinatario);
            this.tableLocalRetirada = new LocalRetiradaDataTable();
            base.Tables.Add(this.tableLocalRetirada);
            this.tableLocalEntrega = new LocalEntregaDataTable();
            base.Tables.Add(this.tableLocalEntrega);
            this.tableItens = new ItensDataTable();
            base.Tables.Add(this.tableItens);
            this.tableICMS = new ICMSDataTable();
            base.Tables.Add(this.tableICMS);
            this.tableTotalICMS = new TotalICMSDataTable();
            base.Tables.Add(this.tableTotalICMS);
            this.tableTotalISSQN = new TotalISSQNDataTable();
            base.Tables.Add(this.tableTotalISSQN);
            this.tableTotalRetencoes = new TotalRetencoesDataTable();
            base.Tables.Add(this.tableTotalRetencoes);
            this.tableTransportadora = new TransportadoraDataTable();
            base.Tables.Add(this.tableTransportadora);
            this.tableVolumes = new VolumesDataTable();
            base.Tables.Add(this.tableVolumes);
            this.tableLacres = new LacresDataTable();
            base.Tables.Add(this.tableLacres);
            this.tableFatura = new FaturaDataTable();
            base.Tables.Add(this.tableFatura);
            this.tableDuplicatas = new DuplicatasDataTable();
            base.Tables.Add(this.tableDuplicatas);
            this.tableInformacaoAdicional = new InformacaoAdicionalDataTable();
            base.Tables.Add(this.tableInformacaoAdicional);
            this.tableObservacoes = new ObservacoesDataTable();
            base.Tables.Add(this.tableObservacoes);
            this.tableExportacao = new ExportacaoDataTable();
            base.Tables.Add(this.tableExportacao);
            this.tableIPI = new IPIDataTable();
            base.Tables.Add(this.tableIPI);
            System.Data.ForeignKeyConstraint fkc;
            fkc = new global::System.Data.ForeignKeyConstraint("FK_NotaFiscal_IdentificacaoNF", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableIdentificacaoNF.IdNotaFiscalColumn});
            this.tableIdentificacaoNF.Constraints.Add(fkc);
            fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = global::System.Data.Rule.Cascade;
            fkc.UpdateRule = global::System.Data.Rule.Cascade;
            fkc = new global::System.Data.ForeignKeyConstraint("FK_NotaFiscal_Emitente", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableEmitente.IdNotaFiscalColumn});
            this.tableEmitente.Constraints.Add(fkc);
            fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = global::System.Data.Rule.Cascade;
            fkc.UpdateRule = global::System.Data.Rule.Cascade;
            fkc = new global::System.Data.ForeignKeyConstraint("FK_NotaFiscal_Destinatario", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableDestinatario.IdNotaFiscalColumn});
            this.tableDestinatario.Constraints.Add(fkc);
            fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = global::System.Data.Rule.Cascade;
            fkc.UpdateRule = global::System.Data.Rule.Cascade;
            fkc = new global::System.Data.ForeignKeyConstraint("FK_NotaFiscal_LocalRetirada", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableLocalRetirada.IdNotaFiscalColumn});
            this.tableLocalRetirada.Constraints.Add(fkc);
            fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = global::System.Data.Rule.Cascade;
            fkc.UpdateRule = global::System.Data.Rule.Cascade;
            fkc = new global::System.Data.ForeignKeyConstraint("FK_NotaFiscal_LocalEntrega", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableLocalEntrega.IdNotaFiscalColumn});
            this.tableLocalEntrega.Constraints.Add(fkc);
            fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = global::System.Data.Rule.Cascade;
            fkc.UpdateRule = global::System.Data.Rule.Cascade;
            fkc = new global::System.Data.ForeignKeyConstraint("FK_Itens_ICMS", new global::System.Data.DataColumn[] {
                        this.tableItens.IdProdutoColumn}, new global::System.Data.DataColumn[] {
                        this.tableICMS.IdProdutoColumn});
            this.tableICMS.Constraints.Add(fkc);
            fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = global::System.Data.Rule.Cascade;
            fkc.UpdateRule = global::System.Data.Rule.Cascade;
            fkc = new global::System.Data.ForeignKeyConstraint("FK_NotaFiscal_TotalICMS", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableTotalICMS.IdNotaFiscalColumn});
            this.tableTotalICMS.Constraints.Add(fkc);
            fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = global::System.Data.Rule.Cascade;
            fkc.UpdateRule = global::System.Data.Rule.Cascade;
            fkc = new global::System.Data.ForeignKeyConstraint("FK_NotaFiscal_TotalISSQN", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableTotalISSQN.IdNotaFiscalColumn});
            this.tableTotalISSQN.Constraints.Add(fkc);
            fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = global::System.Data.Rule.Cascade;
            fkc.UpdateRule = global::System.Data.Rule.Cascade;
            fkc = new global::System.Data.ForeignKeyConstraint("FK_NotaFiscal_TotalRetencoes", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableTotalRetencoes.IdNotaFiscalColumn});
            this.tableTotalRetencoes.Constraints.Add(fkc);
            fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = global::System.Data.Rule.Cascade;
            fkc.UpdateRule = global::System.Data.Rule.Cascade;
            fkc = new global::System.Data.ForeignKeyConstraint("FK_NotaFiscal_Transportadora", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableTransportadora.IdNotaFiscalColumn});
            this.tableTransportadora.Constraints.Add(fkc);
            fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = global::System.Data.Rule.Cascade;
            fkc.UpdateRule = global::System.Data.Rule.Cascade;
            fkc = new global::System.Data.ForeignKeyConstraint("FK_NotaFiscal_Volumes", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableVolumes.IdNotaFiscalColumn});
            this.tableVolumes.Constraints.Add(fkc);
            fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = global::System.Data.Rule.Cascade;
            fkc.UpdateRule = global::System.Data.Rule.Cascade;
            fkc = new global::System.Data.ForeignKeyConstraint("FK_Volumes_Lacres", new global::System.Data.DataColumn[] {
                        this.tableVolumes.IdNotaFiscalColumn,
                        this.tableVolumes.IdVolumeColumn}, new global::System.Data.DataColumn[] {
                        this.tableLacres.IdNotaFiscalColumn,
                        this.tableLacres.IdVolumeColumn});
            this.tableLacres.Constraints.Add(fkc);
            fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = global::System.Data.Rule.Cascade;
            fkc.UpdateRule = global::System.Data.Rule.Cascade;
            fkc = new global::System.Data.ForeignKeyConstraint("FK_NotaFiscal_Fatura", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableFatura.IdNotaFiscalColumn});
            this.tableFatura.Constraints.Add(fkc);
            fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = global::System.Data.Rule.Cascade;
            fkc.UpdateRule = global::System.Data.Rule.Cascade;
            fkc = new global::System.Data.ForeignKeyConstraint("FK_NotaFiscal_Duplicatas", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableDuplicatas.IdNotaFiscalColumn});
            this.tableDuplicatas.Constraints.Add(fkc);
            fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = global::System.Data.Rule.Cascade;
            fkc.UpdateRule = global::System.Data.Rule.Cascade;
            fkc = new global::System.Data.ForeignKeyConstraint("FK_NotaFiscal_InformacaoAdicional", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableInformacaoAdicional.IdNotaFiscalColumn});
            this.tableInformacaoAdicional.Constraints.Add(fkc);
            fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = global::System.Data.Rule.Cascade;
            fkc.UpdateRule = global::System.Data.Rule.Cascade;
            fkc = new global::System.Data.ForeignKeyConstraint("FK_NotaFiscal_Observacoes", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableObservacoes.IdNotaFiscalColumn});
            this.tableObservacoes.Constraints.Add(fkc);
            fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = global::System.Data.Rule.Cascade;
            fkc.UpdateRule = global::System.Data.Rule.Cascade;
            fkc = new global::System.Data.ForeignKeyConstraint("FK_NotaFiscal_Exportacao", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableExportacao.IdNotaFiscalColumn});
            this.tableExportacao.Constraints.Add(fkc);
            fkc.AcceptRejectRule = global::System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = global::System.Data.Rule.Cascade;
            fkc.UpdateRule = global::System.Data.Rule.Cascade;
            this.relationFK_NotaFiscal_IdentificacaoNF = new global::System.Data.DataRelation("FK_NotaFiscal_IdentificacaoNF", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableIdentificacaoNF.IdNotaFiscalColumn}, false);
            this.Relations.Add(this.relationFK_NotaFiscal_IdentificacaoNF);
            this.relationFK_NotaFiscal_Emitente = new global::System.Data.DataRelation("FK_NotaFiscal_Emitente", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableEmitente.IdNotaFiscalColumn}, false);
            this.Relations.Add(this.relationFK_NotaFiscal_Emitente);
            this.relationFK_NotaFiscal_Destinatario = new global::System.Data.DataRelation("FK_NotaFiscal_Destinatario", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableDestinatario.IdNotaFiscalColumn}, false);
            this.Relations.Add(this.relationFK_NotaFiscal_Destinatario);
            this.relationFK_NotaFiscal_LocalRetirada = new global::System.Data.DataRelation("FK_NotaFiscal_LocalRetirada", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableLocalRetirada.IdNotaFiscalColumn}, false);
            this.Relations.Add(this.relationFK_NotaFiscal_LocalRetirada);
            this.relationFK_NotaFiscal_LocalEntrega = new global::System.Data.DataRelation("FK_NotaFiscal_LocalEntrega", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableLocalEntrega.IdNotaFiscalColumn}, false);
            this.Relations.Add(this.relationFK_NotaFiscal_LocalEntrega);
            this.relationFK_Itens_ICMS = new global::System.Data.DataRelation("FK_Itens_ICMS", new global::System.Data.DataColumn[] {
                        this.tableItens.IdProdutoColumn}, new global::System.Data.DataColumn[] {
                        this.tableICMS.IdProdutoColumn}, false);
            this.Relations.Add(this.relationFK_Itens_ICMS);
            this.relationFK_NotaFiscal_TotalICMS = new global::System.Data.DataRelation("FK_NotaFiscal_TotalICMS", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableTotalICMS.IdNotaFiscalColumn}, false);
            this.Relations.Add(this.relationFK_NotaFiscal_TotalICMS);
            this.relationFK_NotaFiscal_TotalISSQN = new global::System.Data.DataRelation("FK_NotaFiscal_TotalISSQN", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableTotalISSQN.IdNotaFiscalColumn}, false);
            this.Relations.Add(this.relationFK_NotaFiscal_TotalISSQN);
            this.relationFK_NotaFiscal_TotalRetencoes = new global::System.Data.DataRelation("FK_NotaFiscal_TotalRetencoes", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableTotalRetencoes.IdNotaFiscalColumn}, false);
            this.Relations.Add(this.relationFK_NotaFiscal_TotalRetencoes);
            this.relationFK_NotaFiscal_Transportadora = new global::System.Data.DataRelation("FK_NotaFiscal_Transportadora", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableTransportadora.IdNotaFiscalColumn}, false);
            this.Relations.Add(this.relationFK_NotaFiscal_Transportadora);
            this.relationFK_NotaFiscal_Volumes = new global::System.Data.DataRelation("FK_NotaFiscal_Volumes", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableVolumes.IdNotaFiscalColumn}, false);
            this.Relations.Add(this.relationFK_NotaFiscal_Volumes);
            this.relationFK_Volumes_Lacres = new global::System.Data.DataRelation("FK_Volumes_Lacres", new global::System.Data.DataColumn[] {
                        this.tableVolumes.IdNotaFiscalColumn,
                        this.tableVolumes.IdVolumeColumn}, new global::System.Data.DataColumn[] {
                        this.tableLacres.IdNotaFiscalColumn,
                        this.tableLacres.IdVolumeColumn}, false);
            this.Relations.Add(this.relationFK_Volumes_Lacres);
            this.relationFK_NotaFiscal_Fatura = new global::System.Data.DataRelation("FK_NotaFiscal_Fatura", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableFatura.IdNotaFiscalColumn}, false);
            this.Relations.Add(this.relationFK_NotaFiscal_Fatura);
            this.relationFK_NotaFiscal_Duplicatas = new global::System.Data.DataRelation("FK_NotaFiscal_Duplicatas", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableDuplicatas.IdNotaFiscalColumn}, false);
            this.Relations.Add(this.relationFK_NotaFiscal_Duplicatas);
            this.relationFK_NotaFiscal_InformacaoAdicional = new global::System.Data.DataRelation("FK_NotaFiscal_InformacaoAdicional", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableInformacaoAdicional.IdNotaFiscalColumn}, false);
            this.Relations.Add(this.relationFK_NotaFiscal_InformacaoAdicional);
            this.relationFK_NotaFiscal_Observacoes = new global::System.Data.DataRelation("FK_NotaFiscal_Observacoes", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableObservacoes.IdNotaFiscalColumn}, false);
            this.Relations.Add(this.relationFK_NotaFiscal_Observacoes);
            this.relationFK_NotaFiscal_Exportacao = new global::System.Data.DataRelation("FK_NotaFiscal_Exportacao", new global::System.Data.DataColumn[] {
                        this.tableNotaFiscal.IdNotaFiscalColumn}, new global::System.Data.DataColumn[] {
                        this.tableExportacao.IdNotaFiscalColumn}, false);
            this.Relations.Add(this.relationFK_NotaFiscal_Exportacao);
            this.relationItens_IPI = new global::System.Data.DataRelation("Itens_IPI", new global::System.Data.DataColumn[] {
                        this.tableItens.IdProdutoColumn}, new global::System.Data.DataColumn[] {
                        this.tableIPI.IdProdutoColumn}, false);
            this.Relations.Add(this.relationItens_IPI);
        }
    }
}
