-- Amostra: a base de dados GDOC da carteira Norte.
CREATE TABLE DOCUMENTOS (id INT NOT NULL PRIMARY KEY, nome NVARCHAR(200) NOT NULL)
GO
