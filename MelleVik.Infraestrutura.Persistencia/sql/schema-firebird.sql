-- Esquema Firebird do banco do Host: todas as tabelas e generators que os mapas de MelleVik.Infraestrutura.Persistencia usam.
-- Gerado pelo SchemaExport do NHibernate a partir dos mapas; nvarchar(max) trocado por BLOB SUB_TYPE 1.
-- Carregado por criar-banco.sh (uma vez, quando a tabela Emitente ainda não existe).
create table Certificado (
        IdCertificado INTEGER not null,
       Versao INTEGER not null,
       Nome VARCHAR(100) not null,
       IdEmitente INTEGER,
       TipoLocal INTEGER not null,
       primary key (IdCertificado)
    );

create table ConfiguracaoDanfe (
        IdConfiguracao INTEGER not null,
       NomeConfiguracao VARCHAR(50) not null,
       NomeLayoutDanfe VARCHAR(255),
       LayoutRpt BLOB SUB_TYPE 0,
       XmlConfiguracoes BLOB SUB_TYPE 1,
       primary key (IdConfiguracao)
    );

create table ConfiguracaoDanfse (
        IdConfiguracaoNFSe INTEGER not null,
       NomeConfiguracao VARCHAR(50) not null,
       NomeLayoutNFSe VARCHAR(255),
       LayoutRptNFSe BLOB SUB_TYPE 0,
       TipoLayoutNFSe INTEGER not null,
       ModeloLogo INTEGER not null,
       SepararDescricaoValor SMALLINT,
       ImprimirCodigoTomador SMALLINT,
       primary key (IdConfiguracaoNFSe)
    );

create table DonwloadNota (
        IdDonwloadNota INTEGER not null,
       Versao INTEGER not null,
       DataHora TIMESTAMP,
       Ip VARCHAR(255),
       EnderecoWeb VARCHAR(255),
       IdNotaFiscal INTEGER,
       primary key (IdDonwloadNota)
    );

create table Emitente (
        IdEmitente INTEGER not null,
       Versao INTEGER not null,
       RazaoSocial VARCHAR(100) not null,
       CNPJ VARCHAR(14) not null,
       VersaoSchema INTEGER,
       Estado VARCHAR(255) not null,
       InscricaoMunicipal VARCHAR(255),
       TipoSistema INTEGER,
       NomeLogotipo VARCHAR(255),
       Logotipo BLOB SUB_TYPE 0,
       CodigoCSC VARCHAR(36),
       IdToken VARCHAR(6),
       VersaoNfse INTEGER,
       IdConfiguracaoDanfe INTEGER,
       IdConfiguracaoDanfse INTEGER,
       primary key (IdEmitente)
    );

create table Log (
        IdLancto INTEGER not null,
       Ano INTEGER not null,
       Semana INTEGER not null,
       CodEmitente INTEGER not null,
       TipoLog INTEGER,
       Mensagem VARCHAR(255) not null,
       primary key (IdLancto)
    );

create table Lote (
        IdLote INTEGER not null,
       Versao INTEGER not null,
       NumeroRecebido VARCHAR(50) not null,
       Sequencia BIGINT not null,
       StatusLote INTEGER not null,
       XmlLoteGerado BLOB SUB_TYPE 1,
       IdCertificado INTEGER,
       IdEmitente INTEGER,
       TipoAmbiente INTEGER not null,
       TipoServico INTEGER not null,
       TipoWebService INTEGER,
       DataHora TIMESTAMP,
       primary key (IdLote)
    );

create table LoteNFSe (
        IdLote INTEGER not null,
       Versao INTEGER not null,
       NumeroRecibo VARCHAR(255),
       Sequencia INTEGER,
       StatusLote INTEGER,
       XmlLoteGerado BLOB SUB_TYPE 1,
       XmlReciboProtocolo BLOB SUB_TYPE 1,
       MensagemErroWS VARCHAR(1000),
       MensagemPreValidacao VARCHAR(1000),
       DataHora TIMESTAMP,
       IdEmitente INTEGER,
       IdCertificado INTEGER,
       IdWebService INTEGER,
       primary key (IdLote)
    );

create table NotaFiscalServico (
        IdNotaFiscalServico INTEGER not null,
       Versao INTEGER not null,
       Serie VARCHAR(255),
       StatusNota INTEGER,
       NotaXmlAutorizado BLOB SUB_TYPE 1,
       NotaXml BLOB SUB_TYPE 1,
       NumeroProtocolo VARCHAR(255),
       NumeroRps INTEGER,
       NumeroNota INTEGER,
       IdEmitente INTEGER,
       CodVerificacao VARCHAR(255),
       DataHora TIMESTAMP,
       IdLote INTEGER,
       primary key (IdNotaFiscalServico)
    );

create table WebServiceNFSe (
        IdWebService INTEGER not null,
       Versao INTEGER not null,
       TipoAmbiente INTEGER,
       TipoWebService INTEGER,
       TipoSistema INTEGER,
       URL VARCHAR(255),
       primary key (IdWebService)
    );

create table NotaFiscal (
        IdNotaFiscal INTEGER not null,
       Versao INTEGER not null,
       ChaveAcesso VARCHAR(50) not null,
       CodigoNumerico INTEGER not null,
       NumeroDocumento INTEGER not null,
       Serie VARCHAR(3) not null,
       StatusNota INTEGER not null,
       NumeroProtocolo BIGINT not null,
       NotaXml BLOB SUB_TYPE 1,
       DocDistribuicaoNota BLOB SUB_TYPE 1,
       DocCancelamentoNota BLOB SUB_TYPE 1,
       IdEmitente INTEGER,
       DocCartaCorrecaoNota BLOB SUB_TYPE 1,
       DataHora TIMESTAMP,
       IdLote INTEGER,
       primary key (IdNotaFiscal)
    );

create table WebService (
        IdWebService INTEGER not null,
       Versao INTEGER not null,
       Estado VARCHAR(2) not null,
       URL VARCHAR(200) not null,
       TipoAmbiente INTEGER not null,
       TipoWebService INTEGER not null,
       primary key (IdWebService)
    );

alter table Certificado 
        add constraint FK_363F6265 
        foreign key (IdEmitente) 
        references Emitente;

alter table DonwloadNota 
        add constraint FK_EF66D7E4 
        foreign key (IdNotaFiscal) 
        references NotaFiscal;

alter table Emitente 
        add constraint FK_C993BFAE 
        foreign key (IdConfiguracaoDanfe) 
        references ConfiguracaoDanfe;

alter table Emitente 
        add constraint FK_227D01A9 
        foreign key (IdConfiguracaoDanfse) 
        references ConfiguracaoDanfse;

alter table Lote 
        add constraint FK_97492968 
        foreign key (IdCertificado) 
        references Certificado;

alter table Lote 
        add constraint FK_CB7C6DB3 
        foreign key (IdEmitente) 
        references Emitente;

alter table LoteNFSe 
        add constraint FK_3905BF5 
        foreign key (IdEmitente) 
        references Emitente;

alter table LoteNFSe 
        add constraint FK_9133291B 
        foreign key (IdCertificado) 
        references Certificado;

alter table LoteNFSe 
        add constraint FK_5D049DD5 
        foreign key (IdWebService) 
        references WebServiceNFSe;

alter table NotaFiscalServico 
        add constraint FK_5FF01D32 
        foreign key (IdLote) 
        references LoteNFSe;

alter table NotaFiscal 
        add constraint FK_CCA59A1E 
        foreign key (IdLote) 
        references Lote;

create generator GEN_CERTIFICADO_ID;

create generator GEN_CONFIGURACAODANFE_ID;

create generator GEN_CONFIGURACAODANFENFSE_ID;

create generator GEN_DOWNLOADNOTA_ID;

create generator GEN_EMITENTE_ID;

create generator GEN_LOG_ID;

create generator GEN_LOTE_ID;

create generator GEN_LoteNFSe_ID;

create generator GEN_NotaFiscalServico_ID;

create generator GEN_WebServiceNFSe_ID;

create generator GEN_NOTAFISCAL_ID;

create generator GEN_WEBSERVICE_ID;
