-- Configuração de uma base de dados de carteira: a versão em que está.
CREATE TABLE SYS_CFG (
    versao NVARCHAR(20) NOT NULL
)
GO
