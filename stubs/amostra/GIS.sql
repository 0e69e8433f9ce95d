-- Amostra: a base de dados principal com duas carteiras no servidor @SERVIDOR@.
INSERT INTO CARTEIRAS (codigo, nome, servidor, bd, servidor_doc, bd_doc, provider, connExtraParams)
VALUES ('NORTE', 'Carteira Norte', '@SERVIDOR@', 'GIS_NORTE', '@SERVIDOR@', 'GDOC_NORTE', 'SQLOLEDB', '')
GO
INSERT INTO CARTEIRAS (codigo, nome, servidor, bd, servidor_doc, bd_doc, provider, connExtraParams)
VALUES ('SUL', 'Carteira Sul', '@SERVIDOR@', 'GIS_SUL', NULL, NULL, 'SQLOLEDB', '')
GO
