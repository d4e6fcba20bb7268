-- NF-e/NFC-e/CT-e/GNRE seed data: the emitter the SEFAZ stand-in (stubs/Sefaz, port 18090) knows as a taxpayer,
-- with its certificate (the test A1 that stubs/Certificado/criar-certificado.sh imports into the current user's My store).
-- Loaded by criar-banco.sh; each insert is skipped when its row is already there, so the file can be loaded again.
-- Enum values: VersaoSchema V400 = 5 (NF-e 4.00); Certificado.Local CurrentUser = 1.
-- CodigoCSC/IdToken: the NFC-e security code (CSC) and its id, used for the QR code hash.

insert into Emitente (IdEmitente, Versao, RazaoSocial, CNPJ, VersaoSchema, Estado, CodigoCSC, IdToken) select gen_id(GEN_EMITENTE_ID, 1), 1, 'MELLEVIK EMISSOR DE TESTE LTDA', '11222333000181', 5, 'SP', '0123456789ABCDEF0123456789ABCDEF', '000001' from rdb$database where not exists (select 1 from Emitente where CNPJ = '11222333000181');
insert into Certificado (IdCertificado, Versao, Nome, IdEmitente, TipoLocal) select gen_id(GEN_CERTIFICADO_ID, 1), 1, 'MELLEVIK EMISSOR DE TESTE LTDA', e.IdEmitente, 1 from Emitente e where e.CNPJ = '11222333000181' and not exists (select 1 from Certificado c where c.IdEmitente = e.IdEmitente);
commit;
