-- Amostra: carteira Norte, uma base de dados normal na versão 12.0.0.0.
INSERT INTO SYS_CFG (versao) VALUES ('12.0.0.0')
GO
CREATE TABLE APOLICES (numero INT NOT NULL PRIMARY KEY, tomador NVARCHAR(100) NOT NULL)
GO
INSERT INTO APOLICES (numero, tomador) VALUES (1, 'Ana Silva')
GO
