-- Substituto de um script de fecho anual da carteira (ANUAL_12.0.0.2__13.0.0.0.ZIP).
-- Tem de deixar SYS_CFG.versao na versão de destino: o ActualizadorGis confirma-o.
PRINT 'Carteira (fecho anual): 12.0.0.2 -> 13.0.0.0'
GO
CREATE TABLE FECHO_ANUAL (ano INT NOT NULL PRIMARY KEY, fechado INT NOT NULL)
GO
INSERT INTO FECHO_ANUAL (ano, fechado) VALUES (2024, 1)
GO
INSERT INTO NOTAS_CARTEIRA (id, texto, autor) VALUES (3, 'Fecho anual 12.0.0.2 -> 13.0.0.0', 'ActualizadorGis')
GO
UPDATE SYS_CFG SET versao = '13.0.0.0'
GO
