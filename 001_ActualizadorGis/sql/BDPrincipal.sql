-- Base de dados principal do GIS: a lista das carteiras, cada uma com a sua base de dados.
-- A versão de cada carteira está na tabela SYS_CFG da sua base de dados (CarteiraSYS_CFG.sql).
CREATE TABLE CARTEIRAS (
    codigo NVARCHAR(20) NOT NULL PRIMARY KEY,
    nome NVARCHAR(100) NOT NULL,
    servidor NVARCHAR(128) NOT NULL,
    bd NVARCHAR(128) NOT NULL,
    servidor_doc NVARCHAR(128) NULL,
    bd_doc NVARCHAR(128) NULL,
    provider NVARCHAR(50) NULL,
    connExtraParams NVARCHAR(255) NULL
)
GO
